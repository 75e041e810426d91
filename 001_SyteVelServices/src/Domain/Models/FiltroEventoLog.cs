/*
 * Optional criteria for reading a service's event log; a null or empty value leaves that criterion
 * out of the query.
 */
using System;

namespace SyteVel.Services.Domain.Models
{
    public class FiltroEventoLog
    {
        public string? Nivel { get; set; }
        public string? Mensagem { get; set; }
        public DateTime? DataInicio { get; set; }
        public DateTime? DataFinal { get; set; }
        public int? Limite { get; set; }
    }
}
