using SyteVel.Client.ServicesConnection;

namespace SyteVel.Services.Domain.Sbo
{
    public class LoginRequest
    {
        public ServiceConnection AmbienteDoSap { get; set; }
        public UsuarioDoSap UsuarioESenha { get; set; }
    }

    public class UsuarioDoSap
    {
        public string CompanyDb { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SessionId { get; set; }
        public string Version { get; set; }
        public int SessionTimeout { get; set; }
    }

    public class SessionContext
    {
        public UsuarioDoSap Usuario { get; set; }
    }
}
