/*
 * Keeps a local LiteDB store of applications and their versions in step with a remote source, and
 * moves each version through download, install and uninstall. Every method opens its own database
 * through InfraLiteDb and disposes it on return, so no connection is shared between calls.
 * RefrehVersoes first asks the remote source for applications using a filter built from the oldest
 * stored version. Then, for each application returned, it fetches versions relative to the newest
 * unlocked one and inserts those whose Id is not yet stored. The download, install and uninstall
 * methods reload the version by Id, call ServicoDeVersaoApp and persist the resulting AppStatus.
 */
using System.Linq;
using System.Linq.Expressions;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Services.Domain.Repositories;
using SyteVel.Services.Domain.Requests;
using LiteDB;

namespace SyteVel.Services.Domain.Apps
{
    public class ServicoDeAplicaoes
    {
        private readonly ServicoDeAplicacoesRemotas _aplicacoesRemotas;
        private readonly ServicoDeVersaoApp _servicoDeVersaoApp;

        public ServicoDeAplicaoes(ServicoDeAplicacoesRemotas aplicacoesRemotas, ServicoDeVersaoApp servicoDeVersaoApp)
        {
            _aplicacoesRemotas = aplicacoesRemotas;
            _servicoDeVersaoApp = servicoDeVersaoApp;
        }

        /// <summary>
        /// Returns every stored Aplicacao with no condition applied.
        /// </summary>
        public List<Aplicacao> ObterSomenteAppNameLocais()
        {
            using var database = new InfraLiteDb().GetDatabase();
            var col = database.GetCollection<Aplicacao>();
            var applications = col.Query().ToList();
            return applications;
        }

        // Obtém aplicações do banco local
        public List<Aplicacao> ObterAplicacoes(ServiceFilters filters)
        {
            using var database = new InfraLiteDb().GetDatabase();
            var col = database.GetCollection<Aplicacao>();

            var applications = col.Query().ToList();
            return applications;
        }

        public List<Aplicacao> ObterAplicacoesInstaladas()
        {
            using var database = new InfraLiteDb().GetDatabase();
            var col = database.GetCollection<Aplicacao>();
            // Collects the AppName of each version with status Installed. An application is still
            // listed once, however many of its versions are installed, because the Contains filter
            // runs over the application collection.
            var versoesInstaladas = database
                .GetCollection<AplicacaoVersao>()
                .Query()
                .Where(x => x.AppStatus == AplicacaoStatusEnum.Installed)
                .Select(x => x.AppName)
                .ToList();

            var applications = col.Query().Where(x => versoesInstaladas.Contains(x.AppName)).ToList();
            return applications;
        }

        // Obtém versões do banco local
        public List<AplicacaoVersao> ObterVersoesInstaladas(string appName, FiltroAppVersao? filtros = null)
        {
            using var database = new InfraLiteDb().GetDatabase();
            // Locked versions are always excluded; the literal "undefined" sent by the client
            // means no name condition.
            Expression<Func<AplicacaoVersao, bool>> pWhere = s => !s.Locked;

            if (appName != "undefined")
            {
                pWhere = s => !s.Locked && s.AppName == appName;
            }

            var col = database.GetCollection<AplicacaoVersao>();
            var list = col.Query().Where(pWhere).ToList();

            // Both filters run in memory after the database query and compare text exactly, with
            // case counting. AppStatus is compared by its enum member name, for example Installed.
            if (!string.IsNullOrEmpty(filtros?.AppStatus))
            {
                list = list.Where(s => s.AppStatus.ToString() == filtros.AppStatus).ToList();
            }
            if (!string.IsNullOrEmpty(filtros?.AppVersion))
            {
                list = list.Where(s => s.AppVersion.ToString() == filtros.AppVersion).ToList();
            }

            return list
                .OrderByDescending(x =>x.DateAdd)
                .ToList();
        }

        // Atualiza e retorna versões disponíveis
        public bool RefrehVersoes(string appName)
        {
            // Removes each occurrence of "undefined" and the surrounding spaces. "undefined" alone
            // becomes empty, which the later queries treat as all applications.
            appName = appName.Replace("undefined", "").TrimStart().TrimEnd();

            // Atualiza as aplicações mais atuais do servidor
            var aplicacoes = AtualizaAplicacao(appName);

            // Atualiza as versões das aplicações mais atuais
            var versoesAtualizadas = AtualizaVersoesAplicacao(aplicacoes);

            // True only if at least one version Id was new to the local store; applications added
            // without any new versions do not count.
            return versoesAtualizadas.Any();
        }

        private List<AplicacaoVersao> AtualizaVersoesAplicacao(List<Aplicacao> aplicacoes)
        {
            using var database = new InfraLiteDb().GetDatabase();
            //Buscando as versoes mais atuais do banco de dados
            var colAppVersao = database.GetCollection<AplicacaoVersao>();
            var versoesAtualizadas = new List<AplicacaoVersao>();

            aplicacoes.ForEach(aplicacao =>
            {
                // The newest unlocked stored version of this application, or null when there is
                // none, is the reference passed to the remote lookup.
                var ultimaVersao = colAppVersao
                    .Query()
                    .Where(x => x.AppName == aplicacao.AppName && !x.Locked)
                    .OrderByDescending(x => x.DateAdd)
                    .FirstOrDefault();
                var versoesRemotas = _aplicacoesRemotas.ObterVersoes(ultimaVersao);
                var versoesAtualizadaNoBanco = InserirNovasVersoesAplicacao(versoesRemotas, colAppVersao);
                versoesAtualizadas.AddRange(versoesAtualizadaNoBanco);
            });

            return versoesAtualizadas;
        }

        private static List<AplicacaoVersao> InserirNovasVersoesAplicacao(
            List<AplicacaoVersao> novasVersoes,
            ILiteCollection<AplicacaoVersao> colAppVersao)
        {
            var versoesNovas = new List<AplicacaoVersao>();

            foreach (var novaVersao in novasVersoes)
            {
                // Existence is checked against the stored collection only, not among the entries
                // of novasVersoes themselves.
                var existsVersao = colAppVersao.Exists(x => x.Id == novaVersao.Id);
                if (!existsVersao)
                {
                    versoesNovas.Add(novaVersao);
                }
            }

            // An empty list inserts nothing, and the returned list is exactly what was written.
            colAppVersao.InsertBulk(versoesNovas);

            return versoesNovas;
        }

        private List<Aplicacao> AtualizaAplicacao(string appName)
        {
            using var database = new InfraLiteDb().GetDatabase();

            //Buscando a versão mais antiga do banco de dados
            var col = database.GetCollection<Aplicacao>();
            var colAppVersao = database.GetCollection<AplicacaoVersao>();
            // With an empty appName the second condition matches every row, so this picks the
            // oldest version of any application. versao is null when nothing is stored.
            var versao = colAppVersao
                .Query()
                .Where(x => x.AppName == appName || appName == string.Empty)
                .OrderBy(x => x.DateAdd, Query.Ascending)
                .FirstOrDefault();

            //Obtendo as aplicações da api por filtro a partir da versão encontrada
            var aplicacao = ObterAplicacaoParaFiltro(appName, versao);
            // The full remote list is returned, including applications already stored, so versions
            // are refreshed for each of them.
            var aplicacoesRemotas = _aplicacoesRemotas.ObterAplicacaos(aplicacao);

            //Inserindo no banco as novas aplicações
            foreach (var aplicacaoRemota in aplicacoesRemotas)
            {
                // Stored applications are left untouched; only unseen Ids are inserted, one at a
                // time.
                var exists = col.Exists(x => x.Id == aplicacaoRemota.Id);
                if (!exists)
                {
                    col.Insert(aplicacaoRemota);
                }
            }

            return aplicacoesRemotas;
        }

        /// <summary>
        /// Without a reference version, DateAdd falls back to the fixed early date in the code, and
        /// an empty name leaves AppName at its default.
        /// </summary>
        private static Aplicacao ObterAplicacaoParaFiltro(string appName, AplicacaoVersao? ultimaVersao)
        {
            var aplicacao = new Aplicacao
            {
                DateAdd = ultimaVersao?.DateAdd ?? new DateTime(1900, 1, 1)
            };

            if (string.IsNullOrEmpty(appName) == false)
            {
                aplicacao.AppName = appName;
            }

            return aplicacao;
        }

        public List<AplicacaoServico> ObterServicos(string appName, string appVersion)
        {
            using var database = new InfraLiteDb().GetDatabase();
            // SelectMany merges the Services lists of all matching versions, giving an empty list
            // when nothing matches.
            var servicos = database.GetCollection<AplicacaoVersao>()
                .Query()
                .Where(x => x.AppName == appName && x.Locked == false && x.AppVersion == appVersion)
                .Select(x => x)
                .ToList();
            
            var results =
                servicos
                    .SelectMany(x => x.Services)
                    .ToList();

            return results;
        }

        public AplicacaoServico ObterServicoAplicacaoPorId(string appName, string appVersion, string appServiceId)
        {
            using var database = new InfraLiteDb().GetDatabase();
            // ToEnumerable moves the nested search over Services into memory; the result is the
            // default value when no service has that Id.
            var servico = database.GetCollection<AplicacaoVersao>()
                .Query()
                .Where(x => x.AppName == appName && x.Locked == false && x.AppVersion == appVersion)
                .ToEnumerable()
                .SelectMany(x => x.Services.Where(s => s.Id == appServiceId))
                .FirstOrDefault();

            return servico;
        }

        public async Task DownloadVersao(AplicacaoVersao aplicacaoVersao)
        {
            using var db = new InfraLiteDb().GetDatabase();
            var app = db.GetCollection<AplicacaoVersao>();
            // An Id that is not stored gives null here, and the status assignment below then
            // throws.
            var aplicacaoDoBanco = app.FindById(aplicacaoVersao.Id);
            aplicacaoDoBanco.AppStatus = AplicacaoStatusEnum.Downloading;
            // Downloading is saved before the transfer starts, so readers of the store see the
            // in-progress state.
            app.Update(aplicacaoDoBanco);
            try
            {
                //Baixo o arquivo
                await _servicoDeVersaoApp.Download(aplicacaoDoBanco);
                
                //Atualiza a versão como baixada
                aplicacaoDoBanco.AppStatus = AplicacaoStatusEnum.Downloaded;
                app.Update(aplicacaoDoBanco);
            }
            catch (Exception e)
            {
                // On any failure, a hash mismatch included, the status returns to None and a new
                // Exception carrying only the original message is thrown.
                aplicacaoDoBanco.AppStatus = AplicacaoStatusEnum.None;
                app.Update(aplicacaoDoBanco);
                throw new Exception(e.Message);
            }
        }

        public async Task InstalarVersao(AplicacaoVersao aplicacaoVersao)
        {
            using var db = new InfraLiteDb().GetDatabase();
            var app = db.GetCollection<AplicacaoVersao>();
            var aplicacaoDoBanco = app.FindById(aplicacaoVersao.Id);
            // If extraction throws, the method exits here and the stored status is left unchanged.
            await _servicoDeVersaoApp.Instalar(aplicacaoDoBanco);
            aplicacaoDoBanco.AppStatus = AplicacaoStatusEnum.Installed;
            app.Update(aplicacaoDoBanco);
        }

        public async Task DesinstalarVersao(AplicacaoVersao aplicacaoVersao)
        {
            using var db = new InfraLiteDb().GetDatabase();
            var app = db.GetCollection<AplicacaoVersao>();
            var aplicacaoDoBanco = app.FindById(aplicacaoVersao.Id);
            await _servicoDeVersaoApp.Desinstalar(aplicacaoDoBanco);
            // The status goes back to Downloaded because only the installation folder is removed
            // and the package file stays.
            aplicacaoDoBanco.AppStatus = AplicacaoStatusEnum.Downloaded;
            app.Update(aplicacaoDoBanco);
        }
    }
}
