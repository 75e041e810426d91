using LiteDB;
using System.Security;

namespace SyteVel.Client.InfrasLiteDb
{
    public class InfraLiteDb
    {
        private static readonly string RootPath = Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaZo", "SyteVels.Services");

        /// <summary>
        /// Retorna o caminho do banco de dados do Web Admin.
        /// Cria o diretório caso não exista.
        /// </summary>
        /// <returns></returns>
        private string GetWebAdminDatabasePath()
        {
            if (!Directory.Exists(RootPath))
            {
                Directory.CreateDirectory(RootPath);
            }

            return Path.Combine(RootPath, "SyteVels.Services.db");
        }

        /// <summary>
        /// Retorna uma instancia do banco de dados do LiteDB (SyteVels.Services.db).
        /// Esta configurado no modo compartilhado por múltiplos processos.
        /// </summary>
        /// <returns></returns>
        public LiteDatabase GetDatabase(string? dataBase = null)
        {
            CriarDiretorioSeNecessario(dataBase);
            var path = dataBase ?? GetWebAdminDatabasePath();

            var connectionStringBuilder = new LiteDB.ConnectionString
            {
                Filename = path,
                Connection = ConnectionType.Shared
            };

            return new LiteDatabase(connectionStringBuilder);
        }


        private void CriarDiretorioSeNecessario(string? dataBase)
        {
            if (string.IsNullOrEmpty(dataBase))
                return;

            var folderPath = Path.GetDirectoryName(dataBase);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }



    }
}
