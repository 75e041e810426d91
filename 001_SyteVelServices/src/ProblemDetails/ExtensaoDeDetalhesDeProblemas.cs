/*
 * Turns errors into RFC 7807 problem-details JSON bodies. UseProblemDetailsExceptionHandler
 * installs a global handler that reads the caught exception, maps it to a status, logs server
 * errors and writes a serialized ProblemDetails. ObterTratativasDeErrosJwt hooks the JWT bearer
 * challenge so that 401 responses get the same JSON shape. Both paths build their bodies through
 * the GerarProblema overloads, which fill Instance from the request path and Title from the
 * status.
 */
using SyteVel.Services.Extensoes;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace SyteVel.Services.ProblemDetails {

    using ProblemDetails = Microsoft.AspNetCore.Mvc.ProblemDetails;

    public static class ExtensaoDeDetalhesDeProblemas {

        public static readonly string CONTENT_TYPE_JSON = "application/problem+json";
        public static readonly string CONTENT_TYPE_XML = "application/problem+xml";

        public static void UseProblemDetailsExceptionHandler(
            this IApplicationBuilder app,
            ILoggerFactory? loggerFactory = null
        ) {

            app.UseExceptionHandler(builder => {
                builder.Run(async context => {
                    var exceptionHandlerFeature = context.Features.Get<IExceptionHandlerFeature>();

                    // Without the feature nothing is written, so the response stays as the
                    // pipeline left it.
                    if(exceptionHandlerFeature is not null) {
                        var exception = exceptionHandlerFeature.Error;
                        var body = ObterFormatoDaExcecaoLancada(loggerFactory, context, exception);
                        var json = JsonSerializer.Serialize(body);
                        // GerarProblema always sets Status from the mapped code, so the 500
                        // fallback only applies if that value is ever left null.
                        await context.AtualizarResposta((HttpStatusCode)body.Status.GetValueOrDefault(500), json, CONTENT_TYPE_JSON);
                    }
                });
            });
        }

        private static ProblemDetails ObterFormatoDaExcecaoLancada(
		    ILoggerFactory? loggerFactory,
		    HttpContext context,
		    Exception exception
	    ) {
		    var status = exception.ObterHttpStatusDaException();
		    // Only 500s are logged, and only when a logger factory was supplied; other mapped
		    // statuses produce no log entry here.
		    if (HttpStatusCode.InternalServerError == status && loggerFactory is not null) {
			    var logger = loggerFactory.CreateLogger("GlobalExceptionHandler");
			    logger.LogError($"Unexpected error: {exception}");
		    }

		    return GerarProblema(context, status, exception);
	    }

        /// <summary>
        /// Unlike the exception overload, this one never adds the stack or error-nature extensions.
        /// </summary>
        public static ProblemDetails GerarProblema(HttpContext context, HttpStatusCode status, string message)
        {
            var problemDetails = new ProblemDetails
            {
                Instance = context.Request.HttpContext.Request.Path,
                Title = DetalhesDoProblemaException.ObterTituloPorStatusHttp(status),
                Status = (int)status,
                Detail = message
            };

            return problemDetails;
        }

        public static ProblemDetails GerarProblema(HttpContext context, HttpStatusCode status, Exception exception) {
            var problemDetails = new ProblemDetails{
                Instance = context.Request.HttpContext.Request.Path,
                Title = DetalhesDoProblemaException.ObterTituloPorStatusHttp(status),
                Status = (int)status,
                Detail = exception.Message
            };
            // The stack trace reaches the client only in Development; elsewhere the message alone.
            if (context.RequestServices.GetService<IHostEnvironment>()?.IsDevelopment() == true)
                problemDetails.Extensions.Add("stack", exception.ToString());

		    // Gives clients a machine-readable marker for a concurrency conflict, separate from
		    // the Detail text.
		    if (exception is Raven.Client.Exceptions.ConcurrencyException) {
			    problemDetails.Extensions.Add("naturezaErro", "concurrency");
		    }
            return problemDetails;
        }

        public static JwtBearerEvents ObterTratativasDeErrosJwt() {
            return new JwtBearerEvents {
                OnChallenge = context => {
                    var json = ObterConfiguracaoDaTratativasDeErrosJwt(context);
                    // Status and content type are set inside the call before the body is written,
                    // since headers cannot change once writing starts.
                    return context.Response.WriteAsync(json);
                }
            };
        }

        public static string ObterConfiguracaoDaTratativasDeErrosJwt(JwtBearerChallengeContext context)
        {
            // Marks the challenge as handled so the JWT handler skips its default 401 response and
            // this body is the only one written.
            context.HandleResponse();

            // True for any authentication failure, not only expiry: an expired token gives "Token
            // expirado", while any other failure gives "Requisição não autorizada", and both use
            // the exception overload.
            var expirouToken = context.AuthenticateFailure is not null;
            var message = expirouToken && context.AuthenticateFailure is SecurityTokenExpiredException
                ? "Token expirado"
                : "Requisição não autorizada";

            // With a failure, wrapping it as the inner exception lets Development responses
            // include its stack; with no failure the string overload is used and no stack is
            // added.
            var problemDetails = expirouToken
                ? GerarProblema(context.HttpContext, HttpStatusCode.Unauthorized, new Exception(message, context.AuthenticateFailure))
                : GerarProblema(context.HttpContext, HttpStatusCode.Unauthorized, message);
            var json = JsonSerializer.Serialize(problemDetails);

            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            context.Response.ContentType = CONTENT_TYPE_JSON;

            return json;
        }
    }
}
