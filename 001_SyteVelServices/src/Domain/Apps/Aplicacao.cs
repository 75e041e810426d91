using LiteDB;

namespace SyteVel.Services.Domain.Apps
{
    /// <summary>
    /// An application of the remote apps server, kept in the local LiteDB.
    /// </summary>
    public class Aplicacao
    {
        [BsonId]
        public string Id { get; set; }
        public string AppName { get; set; }
        public DateTime DateAdd { get; set; }
    }

    /// <summary>
    /// A version of an application: its zip at DownloadUrl (checked against FileHashMd5) and the services it installs.
    /// </summary>
    public class AplicacaoVersao
    {
        [BsonId]
        public string Id { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public AplicacaoStatusEnum AppStatus { get; set; }
        public bool Locked { get; set; }
        public DateTime DateAdd { get; set; }
        public string DownloadUrl { get; set; }
        public string FileHashMd5 { get; set; }
        public List<AplicacaoServico> Services { get; set; } = new();
    }

    /// <summary>
    /// A Windows service of a version; AppServiceCommand is its executable inside the installed version.
    /// </summary>
    public class AplicacaoServico
    {
        public string Id { get; set; }
        public string AppServiceCommand { get; set; }
    }

    public class Aplicacaologon
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ChangePassword { get; set; }
        public bool EnableLogonWithCredentials { get; set; }
    }

    public class AplicacaoAgrupador
    {
        public string GroupName { get; set; }
    }
}
