namespace SyteVel.Services.Domain.Dtos
{
    /// <summary>
    /// Windows administrator login; also read back from the token claims.
    /// </summary>
    public class WindowLoginDto
    {
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }

    public class TestServiceHostDto
    {
        public string Host { get; set; }
        public int? Port { get; set; }
    }

    public class AplicacaoAuxiliaresDto
    {
        public List<Models.ComboItem> AplicacaoStatus { get; set; }
    }
}
