/*
 * Provides two lazily created RavenDB document stores, one for reading and one for writing, each
 * authenticated by its own client certificate. The first access to StoreRead or StoreWrite,
 * directly or through a session property, loads the certificate and initializes the store. Every
 * later access reuses that store. SessionRead and SessionWrite open a new session on each access,
 * which the caller owns and disposes.
 */
using System.Reflection;
using Raven.Client.Documents;
using Raven.Client.Documents.Session;

namespace SyteVel.Services.Infra.Database
{
    public class RavenDbConnection
    {
        private static readonly DatabaseParam readOnlyParam = new()
        {
            CertificationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,$"{Assembly.GetExecutingAssembly().GetName().Name}-Read.exe.conf"),
            CertificationPassword ="<READ_CERTIFICATE_PASSWORD>"
        };

        private static readonly DatabaseParam writeParam = new()
        {
            CertificationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{Assembly.GetExecutingAssembly().GetName().Name}-Write.exe.conf"),
            CertificationPassword = "<WRITE_CERTIFICATE_PASSWORD>"
        };
        
        public static Lazy<IDocumentStore> StoreWrite = new(() => CriarStore(writeParam));
        public static Lazy<IDocumentStore> StoreRead = new(() => CriarStore(readOnlyParam));
        public static IDocumentSession SessionWrite => StoreWrite.Value.OpenSession();
        public static IDocumentSession SessionRead => StoreRead.Value.OpenSession();

        private static IDocumentStore CriarStore(DatabaseParam param)
        {
            // A single URL gives a one-element array.
            string[] urls = param.Urls.Split(',').ToArray();
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(param.CertificationPath, param.CertificationPassword);
            var store = new DocumentStore
            {
                Urls = urls,
                Certificate = cert,
                Database = param.DataBaseName,
                Conventions = 
                {
                    MaxNumberOfRequestsPerSession = 400,
                    UseOptimisticConcurrency = true,
                    IdentityPartsSeparator = '-'
                }
            };
            store.Initialize();
            return store;
        }
    }
}
