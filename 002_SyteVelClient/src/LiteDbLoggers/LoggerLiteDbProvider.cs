/*
 * Creates a LiteDbLogger for each category, all sharing the provider's filter and repository
 * instance; Dispose does nothing, so the repository is left to its owner.
 */
using SyteVel.Client.InfrasLiteDb;
using Microsoft.Extensions.Logging;
using System;

namespace SyteVel.Client.LiteDbLoggers
{
    public class LoggerLiteDbProvider<T> : ILoggerProvider where T : RepositorioLiteDb<EventoLog>
    {
        private readonly Func<string, LogLevel, bool> _filter;
        private readonly T _repository;

        public LoggerLiteDbProvider(Func<string, LogLevel, bool> filter, T repository)
        {
            _filter = filter;
            _repository = repository;
        }
        public ILogger CreateLogger(string categoryName) => new LiteDbLogger<T>(_filter, _repository, categoryName);
        public void Dispose() { }
    }
}
