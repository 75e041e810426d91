/*
 * Holds a string-keyed database and SAP connection record, together with LiteDB query filters and
 * a repository for the ServiceConnection collection. Each repository call opens the database at
 * CaminhoBanco and disposes it before returning, except ObterQuery, whose open database serves the
 * caller's query. Passwords are stored and read here exactly as given;
 * ServiceLiteDbRepositorio.ObterPorId decrypts DBPassword and SAPUserPassword after loading a
 * connection.
 */
using SyteVel.Client.InfrasLiteDb;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SyteVel.Client.ServicesConnection
{
    /// <summary>
    /// Enum Tipo de Provider
    /// </summary>
    public enum ServiceProviderEnum
    {
        /// <summary>
        /// The Description texts are display names; the stored value is the integer kept in
        /// DBProvider.
        /// </summary>
        [Description("SQL Server")]
        SqlServer = 0,
        [Description("Hana")]
        Hana = 1,
        [Description("Hana 2")]
        Hana2 = 2
    }

    public class ServiceConnection
    {
        [BsonId]
        public string Id { get; set; } = null;
        public string Name { get; set; } = null;
        public string DBUser { get; set; } = null;
        public string DBPassword { get; set; } = null;
        public string DBName { get; set; } = null;
        public string ServerName { get; set; } = null;
        public string InstanceName { get; set; } = null;
        public string ServiceLayer { get; set; } = null;
        public int DBProvider { get; set; }
        /// <summary>
        /// Casts the stored int both ways; only DBProvider reaches LiteDB or JSON.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public ServiceProviderEnum DBProviderEnum
        {
            get => (ServiceProviderEnum) DBProvider;
            set => DBProvider = (int) value;
        }

        public bool AmbienteCloud { get; set; }
        public string SAPHost { get; set; } = null;
        public string SAPUserName { get; set; } = null;
        public string SAPUserPassword { get; set; } = null;
        [JsonIgnore]
        [BsonIgnore]
        public string FullServerName
        {
            // ServerName "srv" with InstanceName "inst" gives "srv\inst"; an empty instance
            // returns ServerName alone.
            get
            { 
                if (string.IsNullOrEmpty(InstanceName)) return  ServerName; else  return ServerName + "\\" + InstanceName;
            }
        }
        /// <summary>
        /// These flags are not stored in LiteDB but are serialized to JSON.
        /// </summary>
        [BsonIgnore]
        public bool ChangePassword { get; set; }
        [BsonIgnore]
        public bool ChangeSapUserPassword { get; set; }
        /// <summary>
        /// An Id that is null, empty or only spaces counts as new.
        /// </summary>
        public bool IsNewRecord()
        {
            return string.IsNullOrEmpty(Id?.Trim());
        }

        public bool ServiceLayerNaoDisponivel { get; set; }
        public bool NaoUsarConexaoComSap { get; set; }
        public string SLDServer { get; set; } = null;

    }

    /// <summary>
    /// Each text filter compares against the trimmed argument and ignores case, so " SRV " matches
    /// a stored "srv"; a null argument throws when Trim runs.
    /// </summary>
    public static class ServiceConnectionQueryExtensions
    {
        public static ILiteQueryable<ServiceConnection> WithName(this ILiteQueryable<ServiceConnection> query, string name)
        {
            return query.Where(x => x.Name.Equals(name.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }

        public static ILiteQueryable<ServiceConnection> WithServer(this ILiteQueryable<ServiceConnection> query, string server)
        {
            return query.Where(x => x.ServerName.Equals(server.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }

        public static ILiteQueryable<ServiceConnection> WithProvider(this ILiteQueryable<ServiceConnection> query, int provider)
        {
            return query.Where(x => x.DBProvider == provider);
        }


    }


    /// <summary>
    /// Repositório para Conexão Serviço
    /// </summary>
    public class ServiceConnetionLiteDbRepositorio : RepositorioLiteDb<ServiceConnection>
    {
        private readonly InfraLiteDb _infraLiteDb;


        public ServiceConnetionLiteDbRepositorio(string caminhoBanco = null) : base(caminhoBanco)
        {
            _infraLiteDb = new InfraLiteDb();

        }

        public override void Incluir(ServiceConnection connection)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<ServiceConnection>();
                // Insert stores the object as given, with passwords in whatever form the caller
                // set.
                col.Insert(connection);
            }
        }

        public override void Remover(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<ServiceConnection>();
                // Delete matches the string key directly, unlike the log repository, which
                // converts the id to an ObjectId.
                col.Delete(id);
            }
        }

        public override void Atualizar(ServiceConnection connection)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<ServiceConnection>();
                // Update matches by Id; a connection whose Id is not stored changes nothing.
                col.Update(connection);
            }
        }

        public override ServiceConnection ObterPorId(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<ServiceConnection>();
                // Returns null when no connection has this Id; no passwords are decrypted here.
                var connection = col.FindOne(x => x.Id == id);

                return connection;
            }
        }

        public override IEnumerable<ServiceConnection> ObterTodos()
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<ServiceConnection>();
                // Read before the database is disposed; FindAll alone runs only when enumerated.
                var connection = col.FindAll().ToList();
                return connection;
            }
        }

        public override ILiteQueryable<ServiceConnection> ObterQuery()
        {
            // The query runs after this method returns, so the database stays open (shared mode opens the file per query).
            var db = _infraLiteDb.GetDatabase(CaminhoBanco);
            {
                var col = db.GetCollection<ServiceConnection>();
                // Filters such as WithName chain onto this query before it runs.
                var query = col.Query();
                return query;
            }
        }


    }

}
