using System.Net;

namespace SyteVel.Services.ProblemDetails
{
    /// <summary>
    /// An exception that carries the http status of its problem details.
    /// </summary>
    public class DetalhesDoProblemaException(HttpStatusCode httpStatus, string message) : Exception(message)
    {
        public HttpStatusCode HttpStatus { get; } = httpStatus;

        public static string ObterTituloPorStatusHttp(HttpStatusCode status) =>
            MensagensParaErrosHttp.ListaDeMensagens.TryGetValue(status, out var titulo)
                ? titulo
                : string.Format(MensagensParaErrosHttp.StatusNaoEncontrando, (int)status);
    }
}
