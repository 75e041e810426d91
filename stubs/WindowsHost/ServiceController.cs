// Stand-in for System.ServiceProcess.ServiceController (the Windows service manager), used off Windows.
// Reads and writes the service files of WindowsHostState; starting marks a service Running, stopping marks it Stopped.
using WindowsHost;

namespace System.ServiceProcess
{
    /// <summary>
    /// Status is read again from the service file on every access in this stub, whereas the real
    /// ServiceController keeps the value until Refresh is called.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7
    }

    public class ServiceController(string name) : IDisposable
    {
        public string ServiceName { get; } = name;

        public ServiceControllerStatus Status => Enum.Parse<ServiceControllerStatus>(Read()["status"]);

        public static ServiceController[] GetServices()
        {
            var folder = Path.Combine(WindowsHostState.Folder, "services");
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray()
                : [];
        }

        /// <summary>
        /// Start writes Running at once here, with no StartPending step.
        /// </summary>
        public void Start() => SetStatus(ServiceControllerStatus.Running);

        public void Stop() => SetStatus(ServiceControllerStatus.Stopped);

        public void WaitForStatus(ServiceControllerStatus desiredStatus) => WaitForStatus(desiredStatus, TimeSpan.FromSeconds(30));

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var limit = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > limit)
                    throw new InvalidOperationException($"Time out waiting for service {ServiceName} to reach {desiredStatus}.");
                Thread.Sleep(100);
            }
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            var values = Read();
            values["status"] = status.ToString();
            WindowsHostState.WriteService(ServiceName, values);
        }

        private Dictionary<string, string> Read() =>
            WindowsHostState.ReadService(ServiceName) ?? throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");

        public void Dispose() { }
    }
}
