/*
 * Maps exceptions to HTTP status codes and flattens an exception's message with its inner one for
 * error responses.
 */
using SyteVel.Services.Excessoes;
using SyteVel.Services.ProblemDetails;
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace SyteVel.Services.Extensoes
{
    public static class ExtensaoDaException
    {
        public static HttpStatusCode ObterHttpStatusDaException(this Exception ex)
        {
            // The checks run in order, and the first match wins. A problem-details exception
            // carries its own status, not-found maps to 404, and bad requests and both kinds of
            // validation exception map to 400. Anything else maps to 500.
            if (ex is DetalhesDoProblemaException detalhesDoProblemaException)
                return detalhesDoProblemaException.HttpStatus;

            if (ex is RecursoNaoEncontradoException)
                return HttpStatusCode.NotFound;

            if (ex is BadHttpRequestException)
                return HttpStatusCode.BadRequest;

            if (ex is ValidationException || ex is FluentValidation.ValidationException)
                return HttpStatusCode.BadRequest;

            return HttpStatusCode.InternalServerError;
        }

        public static string ConcatenarMensagemInterna(this Exception ex)
        {
            // Only the first inner exception is added, after a space. For example, "Falha" with
            // inner "Timeout" gives "Falha Timeout", and a blank inner message adds nothing.
            var innerExceptionMessage = string.IsNullOrWhiteSpace(ex.InnerException?.Message) ? string.Empty : $" {ex.InnerException.Message}";

            return $"{ex.Message}{innerExceptionMessage}";
        }
    }
}
