/*
 * A LinqToDB data connection that carries the connection settings (host, credentials, SAP login)
 * alongside itself. It records at construction whether its provider is SAP HANA. That flag picks
 * the SQL dialect for reading the database server's clock and the DI API server type in
 * SboExtentions.
 */
using SyteVel.Services.Extentions;
using LinqToDB;
using LinqToDB.Configuration;
using LinqToDB.Data;
using System;
using System.Linq;

namespace SyteVel.Services.Domain
{
    public class ContextoDoBanco : DataConnection
    {
        const string QueryGetdateForHana = "SELECT current_timestamp as [data] FROM DUMMY";
        const string QueryGetdateForSql = "SELECT SYSDATETIME() data ";

        public IDbConnectionString DbConnectionString { get; set; }
        public ContextoDoBanco(DataOptions options, IDbConnectionString dbConnectionString) : base(options)
        {
            IsHana = DataProvider.Name.Contains("SapHana");
            // Zero turns off the command timeout, so long queries wait for as long as they take.
            CommandTimeout = 0;
            // This is a process-wide static setting, so every construction rewrites it for all
            // LinqToDB queries in the application.
            LinqToDB.Common.Configuration.Linq.CacheSlidingExpiration = System.TimeSpan.FromDays(360);

            DbConnectionString = dbConnectionString;
        }
        public bool IsHana { get; private set; }

        public DateTime GetServerDate()
        {
            // HANA needs the DUMMY table and current_timestamp, while SQL Server uses
            // SYSDATETIME(). Both alias the column "data" so it maps onto Data.data.
            return ((object)this.Query<Data>(IsHana ? QueryGetdateForHana : QueryGetdateForSql).FirstOrDefault().data).To<DateTime>();
        }

        public class Data
        {
            public DateTime data { get; set; }
        }
    }
}
