using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Infra;
using SyteVel.Services.ProblemDetails;

namespace SyteVel.Services.Domain
{
    /// <summary>
    /// Windows services (System.ServiceProcess and the SC command) and Windows logon checks.
    /// </summary>
    public static class WindowServiceHelper
    {
        public const string ServiceNamePrefix = "INV";
        private static readonly TimeSpan Espera = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A wrong user or password answers 401; a user that is not an administrator, 403.
        /// </summary>
        public static void AuthenticateAdminUser(string usuario, string senha)
        {
            if (!WindowsLogon.Autenticar(usuario, senha, out var administrador))
                throw new DetalhesDoProblemaException(HttpStatusCode.Unauthorized, $"Usuário [{usuario}] ou senha do windows inválidos!");
            if (!administrador)
                throw new DetalhesDoProblemaException(HttpStatusCode.Forbidden, $"O usuário [{usuario}] não é administrador do windows!");
        }

        public static void AuthenticateUser(string usuario, string senha)
        {
            if (!WindowsLogon.Autenticar(usuario, senha, out _))
                throw new DetalhesDoProblemaException(HttpStatusCode.BadRequest, $"Usuário [{usuario}] ou senha do windows inválidos!");
        }

        public static void StartService(string serviceName)
        {
            using var service = GetWindowService(serviceName);
            if (service.Status == ServiceControllerStatus.Running)
                return;
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, Espera);
        }

        public static void StopService(string serviceName)
        {
            using var service = GetWindowService(serviceName);
            if (service.Status == ServiceControllerStatus.Stopped)
                return;
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, Espera);
        }

        /// <summary>
        /// Stops and deletes each installed service of the list with SC; one not installed is skipped.
        /// </summary>
        public static void UinstallStandAlone(List<ServiceDefinition> definitions)
        {
            foreach (var definition in definitions.Where(d => IsServiceInstalled(d.ServiceName)))
            {
                StopService(definition.ServiceName);
                using var process = Process.Start(new ProcessStartInfo("SC", $"delete {definition.ServiceName}") { UseShellExecute = false, CreateNoWindow = true });
                process.WaitForExit();
                if (IsServiceInstalled(definition.ServiceName))
                    throw new Exception($"O serviço [{definition.ServiceName}] não foi removido (SC {process.ExitCode})");
            }
        }

        public static ServiceController GetWindowService(string serviceName) => new(serviceName);

        public static bool IsServiceInstalled(string serviceName) =>
            ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
    }
}
