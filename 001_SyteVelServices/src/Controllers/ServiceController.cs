/*
 * Exposes authorized admin endpoints for managed background services, each delegating to
 * WindowServiceRepository: CRUD, host and user checks, install, start, stop, uninstall, version
 * and logon updates, grouping, and reading and exporting logs. Single reads, list reads and the
 * add response go through IServicoDeCriptografia, resolved per call, so clients get an encrypted
 * string, while log events are returned unencrypted. Update, version, install, logon and grouping
 * also pass GetWindowCredentials from BaseAdminController to the repository; start, stop,
 * uninstall and delete do not. Only reads, add, export and token generation return a body, and no
 * action catches exceptions.
 */
using SyteVel.Client.LiteDbLoggers;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Apps;
using SyteVel.Services.Domain.Dtos;
using SyteVel.Services.Domain.Models;
using SyteVel.Services.Domain.Repositories;
using SyteVel.Services.Domain.Requests;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace SyteVel.Services.Controllers
{
    [ApiController]
    [Route("api-admin/[controller]")]
    [Authorize]
    public class ServiceController : BaseAdminController
    {
        private WindowServiceRepository _serviceStorage;
        private readonly IServiceProvider _service;

        public ServiceController(WindowServiceRepository serviceStorage, IServiceProvider service)
        {
            _serviceStorage = serviceStorage;
            _service = service;
        }

        [HttpGet("{id}")]
        public OkObjectResult GetBy(string id)
        {
            // If the encryption service is not registered, GetService returns null and the
            // response body is null.
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            var service = _serviceStorage.GetBy(id);

            var serviceCripty = servicoDeCriptografia?.CriptografarParaBase64(service);

            return Ok(serviceCripty);
        }

        [HttpGet]
        public OkObjectResult GetAll([FromQuery] ServiceFilters filters)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            var services = _serviceStorage.GetAll(filters);

            var serviceCripty = servicoDeCriptografia?.CriptografarParaBase64(services);

            return Ok(serviceCripty);
        }

        [HttpPost]
        public CreatedResult Add([FromBody] Service service)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            _serviceStorage.Add(service);

            var servicoCrypty = servicoDeCriptografia?.CriptografarParaBase64(service);

            // The Location header takes the Id read from service after Add returns.
            return Created(service.Id, servicoCrypty);
        }

        [HttpPut("{id}")]
        public NoContentResult Update(string id, [FromBody] Service service)
        {
            // The route id wins over any Id in the body.
            service.Id = id;

            _serviceStorage.Update(service, GetWindowCredentials());

            return NoContent();
        }

        [HttpPut("{id}/atualizarVersao")]
        public NoContentResult UpdateVersion([FromRoute] string id, [FromBody] AplicacaoVersao aplicacaoVersao)
        {
            // The route id is passed separately here, and the body carries only the version data.
            _serviceStorage.UpdateVersion(id, aplicacaoVersao, GetWindowCredentials());

            return NoContent();
        }

        [HttpDelete("{id}")]
        public NoContentResult Delete(string id)
        {
            _serviceStorage.Delete(id);

            return NoContent();
        }

        [HttpPatch("testarDisponibilidadeHost")]
        public NoContentResult TestHostAvailability([FromBody] TestServiceHostDto request)
        {
            _serviceStorage.TestHostAvailability(request);

            return NoContent();
        }

        [HttpPatch("autenticarUsuario")]
        public NoContentResult AuthenticateUser([FromBody] Service request)
        {
            _serviceStorage.AuthenticateUser(request);

            return NoContent();
        }

        [HttpPatch("instalar")]
        public NoContentResult Install([FromBody] Service service)
        {
            var loginDto = GetWindowCredentials();

            _serviceStorage.Install(service, loginDto);

            return NoContent();
        }

        [HttpPatch("iniciar")]
        public NoContentResult Initiate([FromBody] Service service)
        {
            _serviceStorage.Initiate(service);

            return NoContent();
        }

        [HttpPatch("desinstalar")]
        public NoContentResult Uninstall([FromBody] Service service)
        {
            _serviceStorage.Uninstall(service);

            return NoContent();
        }

        [HttpPatch("parar")]
        public NoContentResult Stop([FromBody] Service service)
        {
            _serviceStorage.Stop(service);

            return NoContent();
        }

        [HttpGet("{id}/getLog")]
        public OkObjectResult GetLog([FromRoute] string id, [FromQuery] FiltroEventoLog filtros)
        {
            var events = _serviceStorage.GetLog(id, filtros);

            return Ok(events);
        }

        [HttpPatch("validarStatusAtualizacao")]
        public NoContentResult ValidateStatusUpdate([FromBody] string serviceId)
        {
            // The id arrives as a bare JSON string body, for example "abc", not as a route or
            // query value.
            _serviceStorage.ValidarStatusAtualizacao(serviceId);

            return NoContent();
        }

        [HttpPatch("exportarLogs/{type}")]
        public IActionResult ExportarLogs([FromBody] string idServico, [FromRoute] string type, [FromQuery] FiltroEventoLog filtros)
        {
            // The service is loaded first because its Name becomes the download file name; its id
            // comes from the JSON string body.
            var service = this._serviceStorage.GetBy(idServico);

            var logFile = _serviceStorage.ExportLog(service, type, filtros);

            // A media type's slash cannot sit inside one route segment, so callers write it with a
            // hyphen: exportarLogs/text-plain becomes content type text/plain. The unchanged
            // hyphenated value is what ExportLog received.
            var logFormatType = type.Replace('-', '/');

            return File(logFile, logFormatType, service.Name);
        }

        [HttpPut("{id}/atribuirLogonServicos")]
        public NoContentResult AssignLogonServicos([FromRoute] string id, [FromBody] Aplicacaologon aplicacaoLogon)
        {
            _serviceStorage.UpdateLogonUser(id, aplicacaoLogon, GetWindowCredentials());

            return NoContent();
        }

        [HttpGet("gerarToken")]
        public OkObjectResult GenerateToken()
        {
            // A fresh random GUID is made on each call, and nothing here stores it, so the server
            // keeps no record of issued values.
            var guid = Guid.NewGuid().ToString();
            return Ok(new { Guid = guid });
        }

        [HttpPut("{id}/agruparServicos")]
        public NoContentResult GroupServices([FromRoute] string id, [FromBody] AplicacaoAgrupador aplicacaoAgrupador)
        {
            // Only GroupName is read from the body and passed on.
            _serviceStorage.UpdateGroupServices(id, aplicacaoAgrupador.GroupName, GetWindowCredentials());

            return NoContent();
        }
    }
}
