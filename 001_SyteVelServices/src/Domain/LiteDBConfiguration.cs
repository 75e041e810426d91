/*
 * Gives the file path of the local LiteDB database under the machine-wide application data folder,
 * creating the folder on first use.
 */
using System;
using System.IO;

namespace SyteVel.Services.Domain
{
    public class LiteDbConfiguration
    {
        static string _rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaZo", "SyteVels.Services");

        public static string GetWebAdminDatabasePath()
        {
            // The directory is created before the path is returned, so the database library can
            // create the file inside it.
            if (!Directory.Exists(_rootPath))
                Directory.CreateDirectory(_rootPath);

            return Path.Combine(_rootPath, "SyteVels.Services.db");
        }
    }
}
