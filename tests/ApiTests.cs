using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using SyteVel.Client.ServicesConnection;
using Xunit;

namespace SyteVel.Tests
{
    public class ApiTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;

        public ApiTests(WebApplicationFactory<Program> factory)
        {
            var folder = Path.Combine(Path.GetTempPath(), "sytevel-tests-host");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "accounts"), "admin:Senha123:true\nuser:User123:false\n");
            Environment.SetEnvironmentVariable("SYTEVEL_WINDOWS_HOST", folder);
            _client = factory.CreateClient();
        }

        [Fact]
        public async Task Versao_is_anonymous_and_protected_routes_answer_401_without_token()
        {
            Assert.Contains("version", await _client.GetStringAsync("api-admin/Apps/versao"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.GetAsync("api-admin/Service")).StatusCode);
        }

        [Fact]
        public async Task Auth_gives_a_token_that_opens_protected_routes_and_refuses_wrong_or_non_admin_users()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "admin", senha = "errada" })).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "user", senha = "User123" })).StatusCode);

            var resposta = await _client.PostAsJsonAsync("api-admin/Auth", new { usuario = "admin", senha = "Senha123" });
            var token = (await resposta.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"];
            var request = new HttpRequestMessage(HttpMethod.Get, "api-admin/Apps/dadoAuxiliar");
            request.Headers.Authorization = new("Bearer", token);
            var corpo = await (await _client.SendAsync(request)).Content.ReadAsStringAsync();
            Assert.Contains("Installed", CryptoHelper.DecryptString(corpo));
        }

        [Fact]
        public void CryptoHelper_round_trip()
        {
            var cifrado = CryptoHelper.EncryptString("segredo");
            Assert.NotEqual("segredo", cifrado);
            Assert.Equal("segredo", CryptoHelper.DecryptString(cifrado));
        }
    }
}
