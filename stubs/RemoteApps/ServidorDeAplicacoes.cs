/*
 * Stand-in for the remote apps server, which no registry serves. It answers the routes that the admin's
 * ServicoDeAplicacoesRemotas calls from the applications and versions of dados/aplicacoes.json, and serves
 * each version's zip (named by DownloadUrl in that file) under downloads/.
 */
using System.Text.Json;

namespace RemoteApps
{
    public class Aplicacao
    {
        public string Id { get; set; }
        public string AppName { get; set; }
        public DateTime DateAdd { get; set; }
    }

    public class Versao : Aplicacao
    {
        public string AppVersion { get; set; }
        public string DownloadUrl { get; set; }
        public string FileHashMd5 { get; set; }
        public List<JsonElement> Services { get; set; }
    }

    public class Dados
    {
        public List<Aplicacao> Aplicacoes { get; set; }
        public List<Versao> Versoes { get; set; }
    }

    public static class ServidorDeAplicacoes
    {
        public static WebApplication Criar(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var pasta = Path.Combine(AppContext.BaseDirectory, "dados");
            var opcoes = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            Dados Ler() => JsonSerializer.Deserialize<Dados>(File.ReadAllText(Path.Combine(pasta, "aplicacoes.json")), opcoes);

            // The applications whose name matches the filter (all when it has none) added on or after its DateAdd.
            app.MapPost("api/aplicacoes", async (HttpRequest request) =>
            {
                var filtro = await JsonSerializer.DeserializeAsync<Aplicacao>(request.Body, opcoes) ?? new Aplicacao();
                return Ler().Aplicacoes.Where(x => (string.IsNullOrEmpty(filtro.AppName) || x.AppName.Equals(filtro.AppName, StringComparison.OrdinalIgnoreCase))
                    && x.DateAdd >= filtro.DateAdd).ToList();
            });

            // The versions of the given last version's application added after it; all versions when none is given.
            app.MapPost("api/versoes", async (HttpRequest request) =>
            {
                var ultima = await JsonSerializer.DeserializeAsync<Versao>(request.Body, opcoes);
                var versoes = Ler().Versoes.Where(x => ultima == null || (x.AppName == ultima.AppName && x.DateAdd > ultima.DateAdd)).ToList();
                versoes.ForEach(x => x.DownloadUrl = $"{request.Scheme}://{request.Host}/downloads/{x.DownloadUrl}");
                return versoes;
            });

            app.MapGet("downloads/{arquivo}", (string arquivo) => Results.File(Path.Combine(pasta, Path.GetFileName(arquivo)), "application/zip"));
            return app;
        }
    }
}
