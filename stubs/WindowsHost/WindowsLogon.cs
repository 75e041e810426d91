// Stand-in for the Windows logon check, used off Windows: the accounts of the WindowsHostState accounts file.
using WindowsHost;

namespace SyteVel.Services.Infra
{
    public static class WindowsLogon
    {
        public static bool Autenticar(string usuario, string senha, out bool administrador)
        {
            var account = WindowsHostState.FindAccount(usuario);
            administrador = account?.Admin == true;
            return account != null && account.Value.Password == senha;
        }
    }
}
