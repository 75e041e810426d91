/*
 * Writes a status code, content type and body to an HTTP response in one call, with JSON as the
 * default content type.
 */
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Threading.Tasks;

namespace SyteVel.Services.Extensoes
{
    public static class ExtensaoParaContextoHttp
    {
        public static async Task AtualizarResposta(this HttpContext context, HttpStatusCode status, string corpo, string tipoDeConteudo = "application/json")
        {
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = tipoDeConteudo;

            // The status and content type must be set before this write, because the first write
            // sends the headers and later changes to them fail.
            await context.Response.WriteAsync(corpo);
        }
    }
}
