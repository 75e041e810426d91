namespace SyteVel.Services.Domain.Requests
{
    /// <summary>
    /// Paging of the list routes; no page or no size returns every row.
    /// </summary>
    public class PaginacaoFilters
    {
        public int? Pagina { get; set; }
        public int? TamanhoPagina { get; set; }
    }

    public class ServiceFilters : PaginacaoFilters
    {
        public string Nome { get; set; }
    }

    public class ServiceConnectionFilters : PaginacaoFilters
    {
        public int? ProvedorDb { get; set; }
        public string Nome { get; set; }
        public string Servidor { get; set; }
    }

    public class FiltroAppVersao
    {
        public string AppStatus { get; set; }
        public string AppVersion { get; set; }
    }
}
