/*
 * Registers a LiteDB logging provider that writes each accepted log entry through the given
 * repository, with one shared provider instance for the container.
 */
using SyteVel.Client.InfrasLiteDb;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace SyteVel.Client.LiteDbLoggers
{
    public static class DbLiteLoggerExtensions
    {
        public static ILoggingBuilder AddDbLiteProvider<T>(this ILoggingBuilder builder, T repository, LogLevel minimumLevel = LogLevel.Debug) where T : RepositorioLiteDb<EventoLog>
        {
            builder.Services.AddSingleton<ILoggerProvider, LoggerLiteDbProvider<T>>(p =>
            {
                // The filter ignores the category: with minimumLevel Information, a Debug entry is
                // dropped and a Warning entry is stored.
                return new LoggerLiteDbProvider<T>((_, logLevel) => logLevel >= minimumLevel, repository: repository);
            });

            // Also sets the builder's minimum level, so entries below it are filtered before any
            // provider sees them.
            builder.SetMinimumLevel(minimumLevel);

            return builder;
        }

    }
}
