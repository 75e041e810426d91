/*
 * Runs the web program in process through WebApplicationFactory and drives its api-admin routes
 * over HTTP, checking each answer and what lands in the Windows host folder, the data store and
 * the download and app folders. The constructor points the program, before the first client is
 * made, at a temporary host folder with two accounts, at the stubs/WindowsHost folder and at a
 * remote-apps server started once per run. Enviar logs in as admin before each request, and Ler
 * also decrypts the answer with CryptoHelper. The tests share that folder and data store, so the
 * services and connections they add are named with fresh Guids.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain;
using SyteVel.Services.Domain.Apps;
using SyteVel.Services.Infra;
using SyteVel.Services.Infra.Sbo;
using Xunit;

namespace SyteVel.Tests
{
    /// <summary>
    /// IClassFixture shares one factory across the tests of this class, while xUnit makes a new
    /// instance per test, so the constructor runs before each test.
    /// </summary>
    public class ApiTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;
        private readonly WebApplicationFactory<Program> _factory;
        /// <summary>
        /// Created on first use and then shared by every instance. Port 0 lets the system pick a
        /// free port, StartAsync is waited on synchronously, and the first bound URL plus a
        /// trailing slash is the value the program receives.
        /// </summary>
        private static readonly Lazy<string> ServidorDeAplicacoes = new(() =>
        {
            var servidor = RemoteApps.ServidorDeAplicacoes.Criar(["--urls", "http://127.0.0.1:0"]);
            servidor.StartAsync().Wait();
            return servidor.Urls.First() + "/";
        });

        /// <summary>
        /// Sets process-wide environment variables before CreateClient, so they are in place when
        /// the factory builds the host on its first client. Later constructor runs write the same
        /// values again.
        /// </summary>
        public ApiTests(WebApplicationFactory<Program> factory)
        {
            var folder = Path.Combine(Path.GetTempPath(), "sytevel-tests-host");
            Directory.CreateDirectory(folder);
            // Two accounts in user:password:admin form. admin may use the API; user has a valid
            // password but no admin right, and the Auth test expects 403 for it.
            File.WriteAllText(Path.Combine(folder, "accounts"), "admin:Senha123:true\nuser:User123:false\n");
            Environment.SetEnvironmentVariable("SYTEVEL_WINDOWS_HOST", folder);
            // Going four levels up from the test output folder (for example
            // tests/bin/Debug/<framework>/) reaches the folder above tests, and its
            // stubs/WindowsHost is then added to PATH.
            var sc = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/WindowsHost"));
            // The colon is the Unix PATH separator, so programs in that folder can be run by name.
            Environment.SetEnvironmentVariable("PATH", $"{Environment.GetEnvironmentVariable("PATH")}:{sc}");
            // Reading Value starts the lazy server the first time any test gets here.
            Environment.SetEnvironmentVariable("ServicoDeAplicacoesRemotas", ServidorDeAplicacoes.Value);
            _factory = factory;
            _client = factory.CreateClient();
        }

        [Fact]
        public async Task Versao_is_anonymous_and_protected_routes_answer_401_without_token()
        {
            Assert.Contains("version", await _client.GetStringAsync("api-admin/Apps/versao"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.GetAsync("api-admin/Service")).StatusCode);
            // Outside Development an error answer carries no stack trace.
            using var producao = _factory.WithWebHostBuilder(b => b.UseEnvironment("Production"));
            // WithWebHostBuilder builds a second host in Production. The bearer value has the
            // three dot-separated parts of a JWT but is not a valid token, so the test expects an
            // error answer.
            var request = new HttpRequestMessage(HttpMethod.Get, "api-admin/Service");
            request.Headers.Authorization = new("Bearer", "x.y.z");
            var recusa = await (await producao.CreateClient().SendAsync(request)).Content.ReadAsStringAsync();
            // Only the body text is checked here, not the status code.
            Assert.Contains("Requisi", recusa);
            Assert.DoesNotContain("stack", recusa);
        }

        [Fact]
        public async Task Auth_gives_a_token_that_opens_protected_routes_and_refuses_wrong_or_non_admin_users()
        {
            // A wrong password is expected to give 401, and a right password for the non-admin
            // account 403. Only the admin account receives a token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "admin", senha = "errada" })).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "user", senha = "User123" })).StatusCode);

            var resposta = await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "admin", senha = "Senha123" });
            // The login answer is a JSON object whose token field holds the bearer token.
            var token = (await resposta.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"];
            var request = new HttpRequestMessage(HttpMethod.Get, "api-admin/Apps/dadoAuxiliar");
            request.Headers.Authorization = new("Bearer", token);
            var corpo = await (await _client.SendAsync(request)).Content.ReadAsStringAsync();
            // Protected GET answers come encrypted, so the body is decrypted before its text is
            // searched.
            Assert.Contains("Installed", CryptoHelper.DecryptString(corpo));
        }

        /// <summary>
        /// Logs in anew for each call, so every request carries a freshly issued admin token and
        /// costs one extra round trip. A null body sends no content; any other object is serialized
        /// as JSON.
        /// </summary>
        private async Task<HttpResponseMessage> Enviar(HttpMethod metodo, string rota, object corpo = null)
        {
            var login = await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "admin", senha = "Senha123" });
            var request = new HttpRequestMessage(metodo, rota) { Content = corpo == null ? null : JsonContent.Create(corpo) };
            request.Headers.Authorization = new("Bearer", (await login.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"]);
            return await _client.SendAsync(request);
        }

        [Fact]
        public async Task Service_is_added_installed_started_stopped_and_uninstalled_on_the_windows_host()
        {
            // The connection is written straight into the repository so that the POST below refers
            // to an existing connection id.
            var conexao = new ServiceConnection { Id = Guid.NewGuid().ToString(), Name = "conexao-" + Guid.NewGuid() };
            new ServiceConnetionLiteDbRepositorio().Incluir(conexao);
            var adicionado = await Enviar(HttpMethod.Post, "api-admin/Service", new { name = "svc-" + Guid.NewGuid(), serviceConnectionId = conexao.Id, appName = "App", appVersion = "1.0", appService = "svc" });
            Assert.Equal(HttpStatusCode.Created, adicionado.StatusCode);
            // The Location header carries the bare id of the new service, which is used both in
            // routes and in the host file name.
            var id = adicionado.Headers.Location!.ToString();
            // The screen sends back the service as GET gives it.
            var servico = System.Text.Json.JsonDocument.Parse(await Ler($"api-admin/Service/{id}")).RootElement;
            // Install is expected to create this file, named INV_ plus the id, in the host folder
            // set by the constructor.
            var arquivo = Path.Combine(Environment.GetEnvironmentVariable("SYTEVEL_WINDOWS_HOST")!, "services", "INV_" + id);

            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/instalar", servico)).StatusCode);
            // A newly installed service is expected to stay Stopped until iniciar is called.
            Assert.Contains("status=Stopped", File.ReadAllText(arquivo));
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/iniciar", servico)).StatusCode);
            var lido = await Ler($"api-admin/Service/{id}");
            // Status is serialized as a number, and 4 is Running in ServiceControllerStatus.
            Assert.Contains("\"Status\":4", lido);
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/parar", servico)).StatusCode);
            Assert.Contains("status=Stopped", File.ReadAllText(arquivo));
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/desinstalar", servico)).StatusCode);
            // Uninstalling removes the service's file, which is the host's record of it.
            Assert.False(File.Exists(arquivo));
        }

        [Fact]
        public async Task ServiceConnection_is_tested_added_listed_updated_and_deleted_against_the_local_hana_replacement()
        {
            var nome = "hana-" + Guid.NewGuid();
            // The first test call uses a wrong database password, so the refusal message is
            // checked before the right password is set.
            var conexao = new Dictionary<string, object> { ["name"] = nome, ["dbUser"] = "sytevel", ["dbPassword"] = "errada", ["dbName"] = "SBODEMO", ["serverName"] = "localhost:30015",
                ["dbProvider"] = 1, ["sapHost"] = "localhost", ["sapUserName"] = "manager", ["sapUserPassword"] = "1234", ["serviceLayer"] = "https://localhost:50000" };
            var recusado = await Enviar(HttpMethod.Patch, "api-admin/ServiceConnection/testConnection", conexao);
            Assert.Contains("banco de dados", await recusado.Content.ReadAsStringAsync());
            conexao["dbPassword"] = "Senha123";
            Assert.Equal(HttpStatusCode.OK, (await Enviar(HttpMethod.Patch, "api-admin/ServiceConnection/testConnection", conexao)).StatusCode);
            // A released DI API company is handed out again, not replaced by a new one.
            var company = SboFactory.GetNew();
            SboFactory.Release();
            // Assert.Same checks identity: GetNew after Release must return the very same object.
            Assert.Same(company, SboFactory.GetNew());
            SboFactory.Release();
            // A connection taken without a transaction is closed when its control is disposed.
            var controle = new ConnectionControl(new DbConnectionString { DBProvider = 1, DBHost = "localhost:30015", DBName = "SBODEMO", DBUser = "sytevel", DBPassword = "Senha123" });
            // The connection object is kept aside so its state can still be read after the control
            // that owns it is disposed.
            var aberta = controle.DataConnection().Connection;
            Assert.Equal(System.Data.ConnectionState.Open, aberta.State);
            controle.Dispose();
            Assert.Equal(System.Data.ConnectionState.Closed, aberta.State);
            var adicionado = await Enviar(HttpMethod.Post, "api-admin/ServiceConnection", conexao);
            Assert.Equal(HttpStatusCode.Created, adicionado.StatusCode);
            var id = adicionado.Headers.Location!.ToString();

            // Filters by name, server and provider together. Below, the same name with
            // ProvedorDb=0 must then not match.
            var lista = await Ler($"api-admin/ServiceConnection?Nome={nome}&Servidor=localhost:30015&ProvedorDb=1");
            Assert.Contains(id, lista);
            // The listing must not echo the stored database password, and SAPUserPassword comes
            // back as an empty string.
            Assert.DoesNotContain("Senha123", lista);
            Assert.Contains("\"SAPUserPassword\":\"\"", lista);
            Assert.DoesNotContain(id, await Ler($"api-admin/ServiceConnection?Nome={nome}&ProvedorDb=0"));
            Assert.Contains(nome, await Ler($"api-admin/ServiceConnection/{id}"));

            // Blank passwords in a PUT are accepted with 204, and the rename to -2 shows that the
            // update was stored.
            conexao["dbPassword"] = string.Empty;
            conexao["sapUserPassword"] = string.Empty;
            conexao["name"] = nome + "-2";
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Put, $"api-admin/ServiceConnection/{id}", conexao)).StatusCode);
            Assert.Contains(nome + "-2", await Ler($"api-admin/ServiceConnection/{id}"));

            var servicos = new ServiceLiteDbRepositorio();
            // While a service refers to the connection, DELETE must fail with 400. Once the
            // service is removed, the same DELETE gives 204.
            var servico = new Service { Id = Guid.NewGuid().ToString(), ServiceConnectionId = id };
            servicos.Incluir(servico);
            Assert.Equal(HttpStatusCode.BadRequest, (await Enviar(HttpMethod.Delete, $"api-admin/ServiceConnection/{id}")).StatusCode);
            servicos.Remover(servico.Id);
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Delete, $"api-admin/ServiceConnection/{id}")).StatusCode);
        }

        [Fact]
        public async Task Service_logon_host_group_update_version_logs_and_delete()
        {
            var conexao = new ServiceConnection { Id = Guid.NewGuid().ToString(), Name = "conexao-" + Guid.NewGuid() };
            new ServiceConnetionLiteDbRepositorio().Incluir(conexao);
            var nome = "svc-" + Guid.NewGuid();
            // Port 0 takes a free loopback port. Holding the listener keeps that port busy, so the
            // availability check must not give 204 until Stop frees it.
            var ocupada = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            ocupada.Start();
            var porta = ((IPEndPoint)ocupada.LocalEndpoint).Port;
            Assert.NotEqual(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/testarDisponibilidadeHost", new { host = "localhost", port = porta })).StatusCode);
            ocupada.Stop();
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/testarDisponibilidadeHost", new { host = "localhost", port = porta })).StatusCode);
            // The freed port is given to the new service. Its name ends in the version, which
            // atualizarVersao later changes to 2.0.
            var id = (await Enviar(HttpMethod.Post, "api-admin/Service", new { name = nome + " 1.0", serviceConnectionId = conexao.Id, appName = "App", appVersion = "1.0", appService = "svc", port = porta })).Headers.Location!.ToString();
            var arquivo = Path.Combine(Environment.GetEnvironmentVariable("SYTEVEL_WINDOWS_HOST")!, "services", "INV_" + id);
            Assert.Contains(id, await Ler($"api-admin/Service?Nome={nome} 1.0"));

            // Anonymous types accept with-expressions, so the second call differs only in the
            // password.
            var usuario = new { id, enableLogonWithCredentials = true, changePassword = true, username = "user", password = "errada" };
            Assert.Equal(HttpStatusCode.BadRequest, (await Enviar(HttpMethod.Patch, "api-admin/Service/autenticarUsuario", usuario)).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/autenticarUsuario", usuario with { password = "User123" })).StatusCode);

            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/instalar", System.Text.Json.JsonDocument.Parse(await Ler($"api-admin/Service/{id}")).RootElement)).StatusCode);
            // Running, the service listens on its own port, and its updates go through.
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/iniciar", System.Text.Json.JsonDocument.Parse(await Ler($"api-admin/Service/{id}")).RootElement)).StatusCode);
            // The service's port is bound again, so it is busy while the logon, group and argument
            // updates run, and the test expects them to succeed anyway.
            ocupada = new System.Net.Sockets.TcpListener(IPAddress.Loopback, porta);
            ocupada.Start();
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Put, $"api-admin/Service/{id}/atribuirLogonServicos", new { username = "user", password = "User123", changePassword = true, enableLogonWithCredentials = true })).StatusCode);
            // The obj value in the service file is expected to be the machine name, a backslash
            // and the user name. FindAccount looks only at the part after the backslash, so the
            // user account still matches.
            Assert.Contains("obj=" + Environment.MachineName + "\\user", File.ReadAllText(arquivo));
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Put, $"api-admin/Service/{id}/agruparServicos", new { groupName = "Grupo" })).StatusCode);
            // JsonNode allows changing one field and sending the rest back as GET gave it.
            var servico = System.Text.Json.Nodes.JsonNode.Parse(await Ler($"api-admin/Service/{id}"))!;
            Assert.Equal("Grupo", (string)servico["Group"]!);
            servico["Arguments"] = "--verbose";
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Put, $"api-admin/Service/{id}", servico)).StatusCode);
            Assert.Contains("--verbose", await Ler($"api-admin/Service/{id}"));
            // The port is freed before the update-status check and the version change.
            ocupada.Stop();

            // The body is the id alone, serialized as a JSON string.
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Service/validarStatusAtualizacao", id)).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Put, $"api-admin/Service/{id}/atualizarVersao", new { appName = "App", appVersion = "2.0" })).StatusCode);
            Assert.Contains(nome + " 2.0", await Ler($"api-admin/Service/{id}"));
            // The host file keeps its INV_ plus id name across the version change.
            Assert.True(File.Exists(arquivo));

            // getLog answers plain, unencrypted JSON, so it is read without Ler. Filtering by
            // message INSTALADO and level Information must leave out ALTERADO entries.
            var log = await (await Enviar(HttpMethod.Get, $"api-admin/Service/{id}/getLog?Mensagem=INSTALADO&Nivel=Information")).Content.ReadAsStringAsync();
            Assert.Contains("[INSTALADO]", log);
            Assert.DoesNotContain("[ALTERADO]", log);
            // A start date of tomorrow, written as yyyy-MM-dd, leaves out every entry written
            // today and gives an empty array.
            Assert.Equal("[]", await (await Enviar(HttpMethod.Get, $"api-admin/Service/{id}/getLog?DataInicio={DateTime.Today.AddDays(1):yyyy-MM-dd}")).Content.ReadAsStringAsync());
            // The export takes the id as its body and the filters as its query. Its lines are
            // semicolon-separated, with the source and the level as fields.
            var exportado = await (await Enviar(HttpMethod.Patch, $"api-admin/Service/exportarLogs/text-csv?Mensagem=ALTERADO&DataInicio={DateTime.Today:yyyy-MM-dd}&DataFinal={DateTime.Today:yyyy-MM-dd}", id)).Content.ReadAsStringAsync();
            Assert.Contains(";WindowServiceRepository;Information;", exportado);
            Assert.DoesNotContain("[INSTALADO]", exportado);

            // Deleting an installed service also removes its host file and its list entry.
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Delete, $"api-admin/Service/{id}")).StatusCode);
            Assert.False(File.Exists(arquivo));
            Assert.DoesNotContain(id, await Ler($"api-admin/Service?Nome={nome} 2.0"));
        }

        /// <summary>
        /// Used only for routes whose answer is encrypted.
        /// </summary>
        private async Task<string> Ler(string rota) => CryptoHelper.DecryptString(await (await Enviar(HttpMethod.Get, rota)).Content.ReadAsStringAsync());

        [Fact]
        public async Task Apps_are_refreshed_from_the_remote_server_then_downloaded_installed_and_uninstalled()
        {
            // Dropping both collections makes the first refresh find everything new, so it reports
            // true and the second reports false. The using block closes the database before the
            // API is called.
            using (var db = new InfraLiteDb().GetDatabase())
            {
                db.DropCollection(nameof(Aplicacao));
                db.DropCollection(nameof(AplicacaoVersao));
            }
            Assert.Contains("true", await (await Enviar(HttpMethod.Get, "api-admin/Apps/refresh/Agente")).Content.ReadAsStringAsync());
            Assert.Contains("false", await (await Enviar(HttpMethod.Get, "api-admin/Apps/refresh/Agente")).Content.ReadAsStringAsync());
            Assert.Contains("Agente", await Ler("api-admin/Apps"));
            // Versions are listed by id. Filtering by AppVersion=1.0 leaves out agente-1.1, and no
            // version is Downloaded yet.
            Assert.Contains("agente-1.1", await Ler("api-admin/Apps/instaladas/Agente/versoes"));
            Assert.DoesNotContain("agente-1.1", await Ler("api-admin/Apps/instaladas/Agente/versoes?AppVersion=1.0"));
            Assert.Equal("[]", await Ler("api-admin/Apps/instaladas/Agente/versoes?AppStatus=Downloaded"));

            // Downloads and installed apps are kept beside the program's database file.
            var pasta = Path.GetDirectoryName(LiteDbConfiguration.GetWebAdminDatabasePath())!;
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Apps/download", new { id = "agente-1.0" })).StatusCode);
            Assert.True(File.Exists(Path.Combine(pasta, "Downloads", "Agente", "1.0", "agente-1.0.zip")));
            Assert.Contains("agente-1.0", await Ler("api-admin/Apps/instaladas/Agente/versoes?AppStatus=Downloaded"));

            using (var db = new InfraLiteDb().GetDatabase())
            {
                var versoes = db.GetCollection<AplicacaoVersao>();
                var versao = versoes.FindById("agente-1.1");
                // A hash of 0 cannot match the package, so the download must report the MD5
                // mismatch and leave no zip behind.
                versao.FileHashMd5 = "0";
                versoes.Update(versao);
            }
            Assert.Contains("Hash MD5", await (await Enviar(HttpMethod.Patch, "api-admin/Apps/download", new { id = "agente-1.1" })).Content.ReadAsStringAsync());
            Assert.False(File.Exists(Path.Combine(pasta, "Downloads", "Agente", "1.1", "agente-1.1.zip")));
            // A package the server does not have is no download, even when the version gives no hash.
            using (var db = new InfraLiteDb().GetDatabase())
            {
                var versoes = db.GetCollection<AplicacaoVersao>();
                var versao = versoes.FindById("agente-1.1");
                // Clearing the hash removes the MD5 check, so only the bad URL can make this
                // download fail.
                versao.FileHashMd5 = null;
                versao.DownloadUrl += ".ausente";
                versoes.Update(versao);
            }
            Assert.NotEqual(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Apps/download", new { id = "agente-1.1" })).StatusCode);
            Assert.DoesNotContain("agente-1.1", await Ler("api-admin/Apps/instaladas/Agente/versoes?AppStatus=Downloaded"));

            // Installing the downloaded 1.0 package unpacks it into Apps/Agente/1.0, and its
            // services are then listed.
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Apps/instalar", new { id = "agente-1.0" })).StatusCode);
            Assert.True(File.Exists(Path.Combine(pasta, "Apps", "Agente", "1.0", "leia-me.txt")));
            Assert.Contains("Agente", await Ler("api-admin/Apps/instaladas"));
            Assert.Contains("Agente.exe", await Ler("api-admin/Apps/instaladas/Agente/versoes/1.0/servicos"));
            // Uninstalling removes that version's folder.
            Assert.Equal(HttpStatusCode.NoContent, (await Enviar(HttpMethod.Patch, "api-admin/Apps/desinstalar", new { id = "agente-1.0" })).StatusCode);
            Assert.False(Directory.Exists(Path.Combine(pasta, "Apps", "Agente", "1.0")));
        }

        [Fact]
        public void CryptoHelper_round_trip()
        {
            // The cipher text must differ from the plain text and decrypt back to it.
            var cifrado = CryptoHelper.EncryptString("segredo");
            Assert.NotEqual("segredo", cifrado);
            Assert.Equal("segredo", CryptoHelper.DecryptString(cifrado));
        }
    }
}
