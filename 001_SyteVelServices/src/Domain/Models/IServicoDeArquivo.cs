/*
 * Contracts for building download, install, log and service file paths, deleting files, and
 * turning any object into an encrypted Base64 string.
 */
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Apps;

namespace SyteVel.Services.Domain.Models
{
    public interface IServicoDeArquivo
    {
        string NomeDiretorioDownload { get; }
        string NomeDiretorioInstalacao { get; }
        string NomeDiretorioLogs { get; }

        string ObterCaminhoDownload(AplicacaoVersao aplicacaoVersao, string fileName = null);
        string ObterCaminhoInstalacao(AplicacaoVersao aplicacaoVersao, string fileName = null);
        string ObterCaminhoServico(Service servico, string fileName = null);

        string CombinarComArquivo(string diretorio, string fileName = null);

        string ObterNomeDoLogDoServico(AplicacaoVersao aplicacaoVersao, Service servico);
        void DeletarArquivo(string diretorio);
    }

    public interface IServicoDeCriptografia
    {
        /// <summary>
        /// It takes any object, so controllers pass single entities and filtered lists alike.
        /// </summary>
        string CriptografarParaBase64(object item);
    }
}
