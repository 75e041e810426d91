using LiteDB;

namespace SyteVel.Client.LiteDbLoggers
{

    /// <summary>
    /// Evento de Log
    /// </summary>
    public class EventoLog
    {
        [BsonId]
        public ObjectId Id { get; set; } = null;

        public string Category { get; set; }
        public int EventId { get; set; }
        public string LogLevel { get; set; }
        public string StackTrace { get; set; } = null;

        public string Message { get; set; }

        /// <summary>
        /// Exception
        ///Update: IMPORTANTE deixar como string caso contrario da erro de serialziaçao
        /// </summary>
        public object Exception { get; set; } = null;

        public DateTime CreatedTime { get; set; }



    }
}
