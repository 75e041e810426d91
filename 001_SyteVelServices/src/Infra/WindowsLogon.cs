using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SyteVel.Services.Infra
{
    /// <summary>
    /// Checks a Windows account: LogonUser of advapi32, then membership in the Administrators group.
    /// Built on Windows only; elsewhere the stand-in in stubs/WindowsHost takes its place.
    /// </summary>
    public static class WindowsLogon
    {
        private const int LogonDeRede = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string usuario, string dominio, string senha, int tipoDeLogon, int provedor, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool Autenticar(string usuario, string senha, out bool administrador)
        {
            administrador = false;
            var partes = usuario.Split('\\');
            var dominio = partes.Length > 1 ? partes[0] : ".";
            if (!LogonUser(partes.Last(), dominio, senha, LogonDeRede, 0, out var token))
                return false;
            try
            {
                using var identity = new WindowsIdentity(token);
                administrador = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            finally
            {
                CloseHandle(token);
            }
            return true;
        }
    }
}
