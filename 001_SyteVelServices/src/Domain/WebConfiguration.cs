namespace SyteVel.Services.Domain
{
    public static class WebConfiguration
    {
        /// <summary>
        /// An installed service is started with --serviceId=&lt;id&gt;.
        /// </summary>
        public const string ServiceIdExeArgumentName = "serviceId";

        /// <summary>
        /// The service id this process was started with, or null when it was started without one.
        /// </summary>
        public static string? GetCurrentServiceSessionId() =>
            Environment.GetCommandLineArgs()
                .Select(x => x.Split('=', 2))
                .FirstOrDefault(x => x.Length == 2 && x[0] == $"--{ServiceIdExeArgumentName}")?[1];
    }

    public static class LogConfiguration
    {
        public const string NomeDiretorio = "Logs";

        /// <summary>
        /// The folder of a service's log databases, beside the admin database.
        /// </summary>
        public static string GetLogPathBy(string name) =>
            Path.Combine(Path.GetDirectoryName(LiteDbConfiguration.GetWebAdminDatabasePath()), NomeDiretorio, name);
    }
}
