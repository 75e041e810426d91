/*
 * Exposes the admin endpoints under api-admin/apps. They list stored applications, installed
 * applications, their versions and their services, refresh versions from the remote source, and
 * download, install or uninstall a version. Each read action gets its data from ServicoDeAplicaoes
 * and returns it passed through CriptografarParaBase64 when an IServicoDeCriptografia is
 * registered. The PATCH actions await the matching async method and answer 204. Every action
 * requires authentication except ObterVersao, which reports the assembly file version.
 */
using SyteVel.Services.Domain.Apps;
using SyteVel.Services.Domain.Dtos;
using SyteVel.Services.Domain.Enums;
using SyteVel.Services.Domain.Models;
using SyteVel.Services.Domain.Repositories;
using SyteVel.Services.Domain.Requests;
using SyteVel.Services.Extentions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Reflection;

namespace SyteVel.Services.Controllers
{
    [ApiController]
    [Route("api-admin/[controller]")]
    [Authorize]
    public class AppsController : BaseAdminController
    {
        private readonly ServicoDeAplicaoes _servicoDeAplicaoes;
        /// <summary>
        /// Used to resolve IServicoDeCriptografia inside each read action; GetService returns null
        /// when no such service is registered.
        /// </summary>
        private readonly IServiceProvider _service;

        public AppsController(ServicoDeAplicaoes servicoDeAplicaoes, IServiceProvider service)
        {
            _servicoDeAplicaoes = servicoDeAplicaoes;
            _service = service;
        }

        [HttpGet]
        public OkObjectResult GetAll([FromQuery] ServiceFilters filters)
        {
            // With no encryption service registered, the null-conditional yields null, so the body
            // is null rather than the plain list.
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();
            var aplicacoes = _servicoDeAplicaoes.ObterAplicacoes(filters);
            var response = servicoDeCriptografia?.CriptografarParaBase64(aplicacoes);
            return new OkObjectResult(response);
        }

        [HttpGet("instaladas")]
        public OkObjectResult Instaladas([FromQuery] ServiceFilters filters)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();
            // Returns only applications with at least one stored version whose status is
            // Installed.
            var aplicacoes = _servicoDeAplicaoes.ObterAplicacoesInstaladas();
            var response = servicoDeCriptografia?.CriptografarParaBase64(aplicacoes);
            return new OkObjectResult(response);
        }

        [HttpGet("refresh/{appName}")]
        public OkObjectResult Refresh([FromRoute] string appName)
        {
            // appName may be the literal "undefined", which RefrehVersoes strips to mean all
            // applications. hasChanges is true only when at least one new version was inserted
            // locally.
            var refresh = _servicoDeAplicaoes.RefrehVersoes(appName);
            return new OkObjectResult(new { hasChanges = refresh });
        }

        [HttpGet("instaladas/{appName}/versoes")]
        public OkObjectResult VersoesInstaladas([FromQuery] FiltroAppVersao filtros, [FromRoute] string appName)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();
            // Passing "undefined" as appName lists the versions of every application; locked
            // versions are excluded and results come newest first.
            var versoes = _servicoDeAplicaoes.ObterVersoesInstaladas(appName, filtros);
            var response = servicoDeCriptografia?.CriptografarParaBase64(versoes);
            return new OkObjectResult(response);
        }

        [HttpGet("instaladas/{appName}/versoes/{appVersion}/servicos")]
        public OkObjectResult ServicosDasVersoesInstaladas([FromRoute] string appName, [FromRoute] string appVersion)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();
            // Merges the services of every unlocked stored version that matches both the name and
            // the version.
            var appServices = _servicoDeAplicaoes.ObterServicos(appName, appVersion);
            var response = servicoDeCriptografia?.CriptografarParaBase64(appServices);
            return new OkObjectResult(response);
        }

        [HttpPatch("download")]
        public async Task<NoContentResult> DownloadVersao([FromBody] AplicacaoVersao aplicacaoVersao)
        {
            // Only the Id from the body is used, to reload the stored version. Its status moves to
            // Downloading, then to Downloaded, or back to None if the download fails.
            await _servicoDeAplicaoes.DownloadVersao(aplicacaoVersao);
            return NoContent();
        }

        [HttpPatch("instalar")]
        public async Task<NoContentResult> Instalar([FromBody] AplicacaoVersao aplicacaoVersao)
        {
            // Installation extracts the locally downloaded package, so a download must have run
            // first; the status becomes Installed only after extraction succeeds.
            await _servicoDeAplicaoes.InstalarVersao(aplicacaoVersao);
            return NoContent();
        }

        [HttpPatch("desinstalar")]
        public async Task<NoContentResult> Desinstalar([FromBody] AplicacaoVersao aplicacaoVersao)
        {
            // Deletes the installation folder and sets the status back to Downloaded, leaving the
            // downloaded package file where it is.
            await _servicoDeAplicaoes.DesinstalarVersao(aplicacaoVersao);
            return NoContent();
        }

        [HttpGet("dadoAuxiliar")]
        public OkObjectResult ObterDadosAuxiliares()
        {
            // Builds one combo item per AplicacaoStatusEnum entry: Codigo is ID's ToString and
            // Descricao comes from GetEnumDescription.
            var appStatus = new TodosOsEnumeradores().ObterTodos<AplicacaoStatusEnum>();
            var comboItens = appStatus
                .Select(x => new ComboItem
                {
                    Codigo = x.ID.ToString(),
                    Descricao = x.ID.GetEnumDescription()
                })
                .ToList();

            var dto = new AplicacaoAuxiliaresDto
            {
                AplicacaoStatus = comboItens
            };
            
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();
            var response = servicoDeCriptografia?.CriptografarParaBase64(dto);

            return new OkObjectResult(response);
        }

        /// <summary>
        /// AllowAnonymous makes this action answer without a token despite the class-level
        /// Authorize.
        /// </summary>
        [HttpGet("versao")]
        [AllowAnonymous]
        public OkObjectResult ObterVersao()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location ?? "");
            var version = versionInfo.FileVersion;
            // A missing FileVersion is reported as an empty string.
            return new OkObjectResult(new { version = version ?? "" });
        }
    }
}
