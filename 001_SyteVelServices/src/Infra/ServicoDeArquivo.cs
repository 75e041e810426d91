using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain;
using SyteVel.Services.Domain.Apps;
using SyteVel.Services.Domain.Models;
using SyteVel.Services.Extentions;

namespace SyteVel.Services.Infra
{
    /// <summary>
    /// Folders beside the admin database (common application data): Downloads/&lt;app&gt;/&lt;version&gt;,
    /// Apps/&lt;app&gt;/&lt;version&gt; and Logs/&lt;service&gt;, each created on use.
    /// </summary>
    public class ServicoDeArquivo : IServicoDeArquivo
    {
        private static readonly string Raiz = Path.GetDirectoryName(LiteDbConfiguration.GetWebAdminDatabasePath());

        public string NomeDiretorioDownload => "Downloads";
        public string NomeDiretorioInstalacao => "Apps";
        public string NomeDiretorioLogs => LogConfiguration.NomeDiretorio;

        public string ObterCaminhoDownload(AplicacaoVersao aplicacaoVersao, string fileName = null) =>
            CombinarComArquivo(CriarDiretorio(Path.Combine(Raiz, NomeDiretorioDownload, aplicacaoVersao.AppName, aplicacaoVersao.AppVersion)), fileName);

        public string ObterCaminhoInstalacao(AplicacaoVersao aplicacaoVersao, string fileName = null) =>
            CombinarComArquivo(CriarDiretorio(Path.Combine(Raiz, NomeDiretorioInstalacao, aplicacaoVersao.AppName, aplicacaoVersao.AppVersion)), fileName);

        public string ObterCaminhoServico(Service servico, string fileName = null) =>
            CombinarComArquivo(CriarDiretorio(Path.Combine(Raiz, NomeDiretorioInstalacao, servico.AppName ?? string.Empty, servico.AppVersion ?? string.Empty)), fileName);

        public string CombinarComArquivo(string diretorio, string fileName = null) =>
            string.IsNullOrEmpty(fileName) ? diretorio : Path.Combine(diretorio, fileName);

        /// <summary>
        /// Logs/&lt;service&gt;/&lt;service&gt;_&lt;version&gt;.db, or &lt;service&gt;.db while the service has no version.
        /// </summary>
        public string ObterNomeDoLogDoServico(AplicacaoVersao aplicacaoVersao, Service servico)
        {
            var versao = aplicacaoVersao?.AppVersion ?? servico.AppVersion;
            var nome = string.IsNullOrEmpty(versao) ? servico.Name : $"{servico.Name}_{versao}";
            return Path.Combine(CriarDiretorio(LogConfiguration.GetLogPathBy(servico.Name)), $"{nome}.db");
        }

        public void DeletarArquivo(string diretorio)
        {
            if (File.Exists(diretorio))
                File.Delete(diretorio);
        }

        private static string CriarDiretorio(string diretorio)
        {
            Directory.CreateDirectory(diretorio);
            return diretorio;
        }
    }

    /// <summary>
    /// A response body as the CryptoHelper encryption of its JSON.
    /// </summary>
    public class ServicoDeCriptografia : IServicoDeCriptografia
    {
        public string CriptografarParaBase64(object item) => CryptoHelper.EncryptString(item.ToJsonStr());
    }
}
