using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;

namespace SyteVel.Services.Domain.Apps
{
    /// <summary>
    /// Client of the remote apps server, whose address is the ServicoDeAplicacoesRemotas setting.
    /// </summary>
    public class ServicoDeAplicacoesRemotas
    {
        private readonly HttpClient _client;

        public ServicoDeAplicacoesRemotas(IConfiguration configuration)
        {
            _client = new HttpClient { BaseAddress = new Uri(configuration["ServicoDeAplicacoesRemotas"] ?? throw new Exception("O endereço do servidor de aplicações (ServicoDeAplicacoesRemotas) não foi configurado!")) };
        }

        /// <summary>
        /// The applications whose name matches the filter (all when it has none) added on or after its DateAdd.
        /// </summary>
        public List<Aplicacao> ObterAplicacaos(Aplicacao filtro) => Enviar<Aplicacao, List<Aplicacao>>("api/aplicacoes", filtro);

        /// <summary>
        /// The versions of the application newer than the given last version; all when none is given.
        /// </summary>
        public List<AplicacaoVersao> ObterVersoes(AplicacaoVersao? ultima) => Enviar<AplicacaoVersao, List<AplicacaoVersao>>("api/versoes", ultima);

        private TResposta Enviar<TFiltro, TResposta>(string rota, TFiltro filtro)
        {
            var response = _client.PostAsJsonAsync(rota, filtro).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadFromJsonAsync<TResposta>().Result;
        }
    }
}
