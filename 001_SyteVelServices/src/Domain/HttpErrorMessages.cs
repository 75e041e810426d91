/*
 * A lookup table of Portuguese user-facing texts for HTTP error status codes, plus a format string
 * for codes the table lacks.
 */
using System.Collections.Generic;
using System.Net;

namespace SyteVel.Services.Domain
{
    /// <summary>
    /// Both members are public static fields, not readonly, so any code can reassign them or add
    /// entries, and the change is seen everywhere in the process.
    /// </summary>
    public static class HttpErrorMessages
    {
        /// <summary>
        /// Texto de notificação do status code: 404, quando nenhum status que existe para status recebido no parâmetro
        /// </summary>
        public static string HttpStatusNotFound = "Status Http {0} não foi encontrado";

        /// <summary>
        /// The table covers 24 codes: eighteen 4xx codes (400 through 417) and six 5xx codes (500
        /// through 505). No 1xx, 2xx or 3xx code is present. Reading a missing code through the
        /// indexer throws KeyNotFoundException, so callers should use TryGetValue and fall back to
        /// HttpStatusNotFound, filling its {0} with the status.
        /// </summary>
        public static Dictionary<HttpStatusCode, string> Messages = new Dictionary<HttpStatusCode, string>
        {
            {HttpStatusCode.BadRequest, "Solicitação inválida"},
            {HttpStatusCode.Unauthorized, "Não autorizado"},
            {HttpStatusCode.PaymentRequired, "Pagamento necessário"},
            {HttpStatusCode.Forbidden, "Proibido"},
            {HttpStatusCode.NotFound, "Não encontrado"},
            {HttpStatusCode.MethodNotAllowed, "Método não permitido"},
            {HttpStatusCode.NotAcceptable, "Não aceito"},
            {HttpStatusCode.ProxyAuthenticationRequired, "Autenticação de proxy necessária"},
            {HttpStatusCode.RequestTimeout, "Tempo de solicitação esgotado"},
            {HttpStatusCode.Conflict, "Conflito"},
            {HttpStatusCode.Gone, "Perdido"},
            {HttpStatusCode.LengthRequired, "Duração necessária"},
            {HttpStatusCode.PreconditionFailed, "Falha de pré-condição"},
            {HttpStatusCode.RequestEntityTooLarge, "Solicitação da entidade muito extensa"},
            {HttpStatusCode.RequestUriTooLong, "Solicitação de URL muito Longa"},
            {HttpStatusCode.UnsupportedMediaType, "Tipo de mídia não suportado"},
            {HttpStatusCode.RequestedRangeNotSatisfiable, "Solicitação de faixa não satisfatória"},
            {HttpStatusCode.ExpectationFailed, "Falha na expectativa"},
            {HttpStatusCode.InternalServerError, "Erro do servidor interno"},
            {HttpStatusCode.NotImplemented, "Não implementado"},
            {HttpStatusCode.BadGateway, "Porta de entrada ruim"},
            {HttpStatusCode.ServiceUnavailable, "Serviço indisponível"},
            {HttpStatusCode.GatewayTimeout, "Tempo limite da porta de entrada"},
            {HttpStatusCode.HttpVersionNotSupported, "Versão HTTP não suportada"}
        };
    }
}
