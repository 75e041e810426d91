/*
 * Turns each ILogger call into an EventoLog and hands it to the repository's Incluir, so an
 * accepted entry is written on the calling thread before Log returns. Log checks the filter first,
 * then formats the message and gathers scopes and exception text into a buffer. It then builds the
 * record from the formatted message, category, event id, level name and UTC time, and adds
 * exception details when an exception is present.
 */
using SyteVel.Client.InfrasLiteDb;
using Microsoft.Extensions.Logging;
using System;
using System.Data.SqlTypes;
using System.Text;

namespace SyteVel.Client.LiteDbLoggers
{
    public class LiteDbLogger<T> : ILogger where T : RepositorioLiteDb<EventoLog>
    {
        private readonly Func<string, LogLevel, bool> _filter;
        private readonly T _repository;
        private readonly string _categoryName;
        private const int MAX_LENGTH = 4096;
        IExternalScopeProvider ScopeProvider { get; set; }

        public LiteDbLogger(Func<string, LogLevel, bool> filter, T repository, string categoryName)
        {
            _filter = filter;
            _repository = repository;
            _categoryName = categoryName;
        }

        public IDisposable BeginScope<TState>(TState state) => ScopeProvider?.Push(state);

        /// <summary>
        /// A null filter accepts every level; otherwise the category and level decide.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => _filter == null || _filter(_categoryName, logLevel);

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {

            var logBuilder = new StringBuilder();

            // Disabled levels return here, before the formatter runs.
            if (!IsEnabled(logLevel))
                return;

            ArgumentNullException.ThrowIfNull(formatter);

            var message = formatter(state, exception);

            if (!string.IsNullOrEmpty(message))
            {
                logBuilder.Append(message);
                logBuilder.Append(Environment.NewLine);
            }

            GetScope(logBuilder);
            AppendExceptionSeNecessario(exception, logBuilder);



            if (logBuilder.Length > MAX_LENGTH)
                logBuilder.Length = MAX_LENGTH;


            var eventoLog = new EventoLog
            {
                Message = message,
                EventId = eventId.Id,
                Category = _categoryName,
                LogLevel = logLevel.ToString(),
                CreatedTime = DateTime.UtcNow,
            };

            // Exception details go to separate fields; with no exception, StackTrace and Exception
            // stay null.
            PreencherEventoLogComException(exception, eventoLog);

            _repository.Incluir(eventoLog);
        }

        private static void AppendExceptionSeNecessario(Exception exception, StringBuilder logBuilder)
        {
            if (exception == null)
                return;

            var exceptionString = exception?.ToString() ?? "";

            if (exceptionString.Length > 2000)
                exceptionString = exceptionString.Substring(0, 2000);

            logBuilder.Append(exceptionString);
        }

        private static void PreencherEventoLogComException(Exception exception, EventoLog eventoLog)
        {
            if (exception == null)
                return;

            var exceptionStackTrace = exception.StackTrace ?? "";
            // A stack trace of 5000 characters is stored as its first 4000; a null one becomes an
            // empty string.
            eventoLog.StackTrace = exceptionStackTrace.Length > 4000 ? exceptionStackTrace.Substring(0, 4000) : exceptionStackTrace;
            eventoLog.Exception = exception.ToString();
        }

        /// <summary>
        /// Writes the active scopes on one line: scopes A and B give "=&gt; A =&gt; B", because
        /// comparing the builder length with its length before the first scope picks the separator.
        /// </summary>
        private void GetScope(StringBuilder stringBuilder)
        {

            var scopeProvider = ScopeProvider;
            // Without a scope provider nothing is appended, not even the line break.
            if (scopeProvider == null)
                return;

            var initialLength = stringBuilder.Length;

            scopeProvider.ForEachScope<(StringBuilder Builder, int Length)>((scope, state) => {
                var (builder, length) = state;
                var first = length == builder.Length;
                builder.Append(first ? "=> " : " => ").Append(scope);
            }, (stringBuilder, initialLength));

            stringBuilder.AppendLine();
        }
    }
}
