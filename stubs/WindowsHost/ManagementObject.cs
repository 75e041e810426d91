// Stand-in for System.Management (WMI), used off Windows: only Win32_Service.Change, which sets a service's logon
// account in the WindowsHostState service file. Returns 22 (invalid account) for an account the logon stand-in does not know.
using WindowsHost;

namespace System.Management
{
    public class ManagementPath(string path)
    {
        public string Path { get; } = path;
    }

    public class ManagementObject(ManagementPath path) : IDisposable
    {
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Change")
                throw new NotSupportedException($"Stand-in: method {methodName} is not supported");
            var name = path.Path.Split('\'')[1];
            var values = WindowsHostState.ReadService(name) ?? throw new InvalidOperationException("Not found");
            if (args[6] is string account)
            {
                if (WindowsHostState.FindAccount(account) == null)
                    return 22U;
                values["obj"] = account;
            }
            WindowsHostState.WriteService(name, values);
            return 0U;
        }

        public void Dispose() { }
    }
}
