/*
 * One named parameter of a service, stored inside Service.Parametros; GerarToken may be null when
 * it is not set.
 */
using LiteDB;

namespace SyteVel.Client.ServicesConnection
{ 
    public class ServiceParametro
    {
        [BsonId]
        public string Id { get; set; } = null;

        public string Nome { get; set; }

        public string Descricao { get; set; }

        public string Valor { get; set; }
        public bool? GerarToken { get; set; }
    }
}
