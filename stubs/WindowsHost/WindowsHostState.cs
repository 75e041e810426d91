// Stand-in for the Windows host (service manager and logon), shared state of its parts.
// One folder, from SYTEVEL_WINDOWS_HOST (default: <temp>/sytevel-windows-host), holds:
//   services/<name>  one file per installed service, lines key=value (name, displayname, binpath, start, obj, status),
//                    written by the SC script beside this file and by ServiceController/ManagementObject;
//   accounts         one line per Windows account: user:password:admin (admin = true/false).
namespace WindowsHost
{
    public static class WindowsHostState
    {
        public static string Folder =>
            Environment.GetEnvironmentVariable("SYTEVEL_WINDOWS_HOST") is { Length: > 0 } folder
                ? folder
                : Path.Combine(Path.GetTempPath(), "sytevel-windows-host");

        public static string ServicePath(string name) => Path.Combine(Folder, "services", name);

        public static Dictionary<string, string> ReadService(string name)
        {
            var path = ServicePath(name);
            if (!File.Exists(path))
                return null;
            return File.ReadAllLines(path).Where(l => l.Contains('='))
                .ToDictionary(l => l[..l.IndexOf('=')], l => l[(l.IndexOf('=') + 1)..]);
        }

        public static void WriteService(string name, Dictionary<string, string> values) =>
            File.WriteAllLines(ServicePath(name), values.Select(x => $"{x.Key}={x.Value}"));

        /// <summary>The account (user without domain), or null when the accounts file does not know it.</summary>
        public static (string Password, bool Admin)? FindAccount(string user)
        {
            var path = Path.Combine(Folder, "accounts");
            var name = user?.Split('\\').Last();
            if (!File.Exists(path) || string.IsNullOrEmpty(name))
                return null;
            foreach (var parts in File.ReadAllLines(path).Select(l => l.Split(':')).Where(p => p.Length == 3))
            {
                if (string.Equals(parts[0], name, StringComparison.OrdinalIgnoreCase))
                    return (parts[1], parts[2].Trim() == "true");
            }
            return null;
        }
    }
}
