/*
 * Holds the document-store database name, comma-separated server URLs, and the client certificate
 * file and password.
 */
namespace SyteVel.Services.Infra.Database
{
    internal class DatabaseParam
    {
        public string DataBaseName => "SyteVels";
        public string Urls => "https://docstore.example";

        public string CertificationPath { get; set; }
        public string CertificationPassword { get; set; }
    }
}
