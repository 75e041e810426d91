/*
 * Describes how the admin web server is registered as a Windows service: its name, display name,
 * executable and start mode.
 */
using SyteVel.Client.ServicesConnection;
using System;
using System.IO;

namespace SyteVel.Services.Domain
{
    public abstract class SyteVelsAdminService
    {
        /// <summary>
        /// The service name takes WindowServiceHelper's prefix. "start=auto" makes the service
        /// start with the system.
        /// </summary>
        public static ServiceDefinition Definition = new ServiceDefinition
        {
            ServiceName = $"{WindowServiceHelper.ServiceNamePrefix}_SyteVelsAdminService",
            ViewName = "Invent Apps Admin [Web Server]",
            ExeServicePath = GetExeServicePath(),
            Options = "start=auto"
        };

        private static string GetExeServicePath()
        {
            // The executable is expected beside the running assembly, in the application's base
            // directory.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyteVel.Services.exe");

            return exe;
        }
    }
}
