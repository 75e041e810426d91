/*
 * Holds connection settings for a database and an SAP instance, covering credentials, hosts, names
 * and status. The connection string, the common database and the HANA checks are read-only.
 */
namespace SyteVel.Services.Domain
{
    public interface IDbConnectionString
    {
        string ConnectionString { get; }

        bool IsHana();

        bool IsHana2 { get; }

        string CommonDb { get; }

        int DBProvider { get; set; }
        string DBUser { get; set; }
        string DBPassword { get; set; }
        string DBHost { get; set; }
        string DBName { get; set; }

        string SAPUserName { get; set; }
        string SAPUserPassword { get; set; }

        int ConfigStatus { get; set; }

        string Domain { get; set; }

        string DBDescription { get; set; }

        string SAPHost { get; set; }
        string InstanceName { get; set; }
        string SLDServer { get; set; }
    }
}
