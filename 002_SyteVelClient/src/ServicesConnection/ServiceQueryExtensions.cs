/*
 * Adds case-insensitive filters for Service queries; WithLogDatabaseName lets
 * EventoLogLiteDbRepository find the service that owns a log database path through BancoDadosLog.
 */
using LiteDB;
using System.Linq.Expressions;

namespace SyteVel.Client.ServicesConnection
{
    public static class ServiceQueryExtensions
    {
        public static ILiteQueryable<Service> WithName(this ILiteQueryable<Service> query, string name)
        {
            return query.Where(x => x.Name.Equals(name.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The argument is trimmed but the stored value is not; a null argument throws.
        /// </summary>
        public static ILiteQueryable<Service> WithLogDatabaseName(this ILiteQueryable<Service> query, string logDatabaseName)
        {
            return query.Where(x => x.BancoDadosLog.Equals(logDatabaseName.Trim(), StringComparison.InvariantCultureIgnoreCase));
        }


    }

}
