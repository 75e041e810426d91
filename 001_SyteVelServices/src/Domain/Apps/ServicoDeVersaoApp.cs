/*
 * Handles the file side of a version's lifecycle: fetching its package over HTTP, checking it
 * against an expected MD5, extracting it as a zip, and deleting the extracted folder. Paths come
 * from IServicoDeArquivo. The package is saved under the download folder with the file name at the
 * end of DownloadUrl, and Instalar rebuilds that same path, so it depends on a prior Download.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using SyteVel.Services.Domain.Models;

namespace SyteVel.Services.Domain.Apps
{
    public class ServicoDeVersaoApp
    {
        private readonly IServicoDeArquivo _servicoDeArquivo;

        public ServicoDeVersaoApp(IServicoDeArquivo servicoDeArquivo)
        {
            _servicoDeArquivo = servicoDeArquivo;
        }

        public async Task Download(AplicacaoVersao aplicacaoVersao)
        {
            var fileName = Path.GetFileName(aplicacaoVersao.DownloadUrl);
            var caminhoDownload = _servicoDeArquivo.ObterCaminhoDownload(aplicacaoVersao, null);
            var caminhoLocal = _servicoDeArquivo.CombinarComArquivo(caminhoDownload, fileName);

            //baixo o arquivo diretamente com o url
            var uri = new Uri(aplicacaoVersao.DownloadUrl);
            // A new client is created for each download. Its ten-minute timeout covers the whole
            // body, since GetAsync reads the full content before returning.
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(10)
            };
            using var response = await client.GetAsync(uri);
            // An error answer (not found, server error) is no package and is not saved as one.
            response.EnsureSuccessStatusCode();
            // FileMode.Create overwrites any earlier file at the same path.
            await using var fs = new FileStream(caminhoLocal, FileMode.Create);
            await response.Content.CopyToAsync(fs);
            // Closed explicitly so the file can be reopened for hashing; the later implicit
            // dispose of an already disposed stream does nothing.
            await fs.DisposeAsync();
            ValidarHashDoArquivoComHashDaVersao(aplicacaoVersao, caminhoLocal);
        }

        private void ValidarHashDoArquivoComHashDaVersao(AplicacaoVersao aplicacaoVersao, string caminhoLocal)
        {
            var hashDoArquivo = CalcularHashMd5DoArquivo(caminhoLocal);
            var hashEsperado = aplicacaoVersao.FileHashMd5;
            // When there is no expected hash, no check is done and the file is kept.
            if (string.IsNullOrEmpty(hashEsperado))
                return;
            // The comparison is exact against lowercase hex with no dashes, so an expected hash
            // written in uppercase does not match.
            if (hashDoArquivo == hashEsperado)
                return;
            // The mismatched file is deleted before throwing, so it is not left for Instalar.
            _servicoDeArquivo.DeletarArquivo(caminhoLocal);
            throw new Exception("Hash MD5 da versão não confere com o hash MD5 do arquivo baixado");
        }

        private static string CalcularHashMd5DoArquivo(string caminhoArquivo)
        {
            using var md5 = MD5.Create();
            using var stream = File.OpenRead(caminhoArquivo);
            var hashBytes = md5.ComputeHash(stream);
            // For example, the bytes 0A FF become "0aff".
            return BitConverter.ToString(hashBytes).ToLowerInvariant().Replace("-", "");
        }

        public Task Instalar(AplicacaoVersao aplicacaoVersao)
        {
            var fileName = Path.GetFileName(aplicacaoVersao.DownloadUrl);
            var caminhoDownload = _servicoDeArquivo.ObterCaminhoDownload(aplicacaoVersao);
            var caminhoLocal = _servicoDeArquivo.CombinarComArquivo(caminhoDownload, fileName);
            var caminhoInstalacao = _servicoDeArquivo.ObterCaminhoInstalacao(aplicacaoVersao);
            
            // overwrite true replaces files already in the installation folder with the package's
            // copies.
            ZipFile.ExtractToDirectory(caminhoLocal, caminhoInstalacao, true);

            return Task.CompletedTask;
        }

        public Task Desinstalar(AplicacaoVersao aplicacaoVersao)
        {
            var caminhoInstalacao = _servicoDeArquivo.ObterCaminhoInstalacao(aplicacaoVersao);
            var directoryInfo = new DirectoryInfo(caminhoInstalacao);
            // A missing folder is treated as already uninstalled.
            if (directoryInfo.Exists == false)
                return Task.CompletedTask;
            
            // The recursive delete removes every extracted file and subfolder.
            directoryInfo.Delete(true);
            
            return Task.CompletedTask;
        }
    }
}
