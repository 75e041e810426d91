/*
 * Holds the database and SAP login settings and builds a provider-specific connection string from
 * them. DBProvider is an integer: the HANA checks treat 1 and 2 as HANA, and the ConnectionString
 * getter casts it to ServiceProviderEnum to choose a format. Both string builders share
 * GetCompleteHostName, so a named SQL Server instance is appended the same way for either
 * provider.
 */
using SyteVel.Client.ServicesConnection;

namespace SyteVel.Services.Domain
{
    public class DbConnectionString : IDbConnectionString
    {
        public string ConnectionString
        {
            get
            {
                // Any provider other than SqlServer, Hana or Hana2 throws when the string is read.
                switch ((ServiceProviderEnum)DBProvider)
                {
                    case ServiceProviderEnum.SqlServer:
                        return GetSqlServerConnectionString();

                    case ServiceProviderEnum.Hana:
                    case ServiceProviderEnum.Hana2:
                        return GetHanaOdbcConnectionString();

                    default: throw new System.NotSupportedException("Não há suporte para o provedor de banco selecionado!");
                }
            }
        }
        private string GetHanaOdbcConnectionString()
        {
            var completeHostName = GetCompleteHostName();
            // Builds an ODBC string for the HANA driver. DBName goes in as CURRENTSCHEMA, so on
            // HANA the company database is addressed as a schema.
            return $"DRIVER={{HDBODBC}};UID={DBUser};PWD={DBPassword};SERVERNODE={completeHostName};CURRENTSCHEMA={DBName}";
        }

        private string GetSqlServerConnectionString()
        {
            var completeHostName = GetCompleteHostName();
            // The doubled braces in the HANA string above are the escape for a literal brace in an
            // interpolated string, giving DRIVER={HDBODBC}.
            return $"Server={completeHostName};Database={DBName};User Id={DBUser};Password={DBPassword};MultipleActiveResultSets=True;TrustServerCertificate=True";
        }

        /// <summary>
        /// Only provider 2 counts as Hana2, while IsHana() accepts both 1 and 2.
        /// </summary>
        public bool IsHana2 => DBProvider == 2;
        public string ProviderName => IsHana() ? "Sap.Data.Hana" : "System.Data.SqlClient";
        /// <summary>
        /// The shared company database name differs by platform: HANA has no hyphen in it, SQL
        /// Server does.
        /// </summary>
        public string CommonDb => IsHana() ? "SBOCOMMON" : "SBO-COMMON";
        
        public string Domain { get; set; } = string.Empty;
        public string DBUser { get; set; }
        public string DBPassword { get; set; }
        public int DBProvider { get; set; }
        public string DBHost { get; set; }
        public string DBName { get; set; }
        public string DBDescription { get; set; } = string.Empty;
        public string SAPUserName { get; set; }
        public string SAPUserPassword { get; set; }
        public int ConfigStatus { get; set; }
        public string SAPHost { get; set; }
        public string InstanceName { get; set; }
        public string SLDServer { get; set; }

        public bool IsHana()
        {
            return DBProvider == 1 || DBProvider == 2;
        }

        public string GetCompleteHostName()
        {
            // A blank or whitespace-only InstanceName counts as no instance. For example, DBHost
            // "db01" with InstanceName "SQLEXPRESS" gives "db01\SQLEXPRESS", while with
            // InstanceName "  " it gives "db01".
            if (string.IsNullOrEmpty(InstanceName?.Trim()))
            {
                return DBHost;
            }

            return DBHost + "\\" + InstanceName;
        }
    }
}
