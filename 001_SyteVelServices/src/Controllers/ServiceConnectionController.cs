/*
 * Exposes authorized admin HTTP endpoints that read, add, change, delete and test stored service
 * connections, passing each request to WindowServiceConnectionRepository. Read and add responses
 * go through IServicoDeCriptografia, which is resolved from the service provider on each call, so
 * clients receive an encrypted string rather than the object. Update, delete and test return no
 * body. No action catches exceptions, so repository failures reach the ASP.NET Core pipeline.
 */
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Dtos;
using SyteVel.Services.Domain.Models;
using SyteVel.Services.Domain.Repositories;
using SyteVel.Services.Domain.Requests;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace SyteVel.Services.Controllers
{
    [ApiController]
    [Route("api-admin/[controller]")]
    [Authorize]
    public class ServiceConnectionController : ControllerBase
    {
        private readonly WindowServiceConnectionRepository _serviceConnectionStorage;
        private readonly IServiceProvider _service;

        public ServiceConnectionController(WindowServiceConnectionRepository serviceConnectionStorage, IServiceProvider service)
        {
            _serviceConnectionStorage = serviceConnectionStorage;
            _service = service;
        }

        [HttpGet("{id}")]
        public OkObjectResult GetBy(string id)
        {
            // GetService returns null when no IServicoDeCriptografia is registered; the
            // null-conditional call then yields null and Ok sends an empty body.
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            var connection = this._serviceConnectionStorage.GetBy(id, false);

            var connectionCripty = servicoDeCriptografia?.CriptografarParaBase64(connection);

            return Ok(connectionCripty);
        }

        [HttpGet]
        public OkObjectResult GetAll([FromQuery] ServiceConnectionFilters filtros)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            var serviceConnections = this._serviceConnectionStorage.GetAll(filtros);

            var connectionCripty = servicoDeCriptografia?.CriptografarParaBase64(serviceConnections);

            return Ok(connectionCripty);
        }

        [HttpPost]
        public CreatedResult Add([FromBody] ServiceConnection connection)
        {
            var servicoDeCriptografia = _service.GetService<IServicoDeCriptografia>();

            _serviceConnectionStorage.Add(connection);

            var connectionCripty = servicoDeCriptografia?.CriptografarParaBase64(connection);

            // The location uses connection.Id as read after Add, so it reflects whatever Id the
            // repository left on the object.
            return Created(connection.Id, connectionCripty);
        }

        [HttpPut("{id}")]
        public NoContentResult Update(string id, [FromBody] ServiceConnection connection)
        {
            // The route id overrides any Id in the body, so PUT api-admin/ServiceConnection/abc
            // updates record abc whatever the payload says.
            connection.Id = id;

            _serviceConnectionStorage.Update(connection);

            return NoContent();
        }

        [HttpDelete("{id}")]
        public NoContentResult Delete(string id)
        {
            _serviceConnectionStorage.Delete(id);

            return NoContent();
        }

        [HttpPatch("testConnection")]
        public OkResult TestConnection([FromBody] ServiceConnection connection)
        {
            _serviceConnectionStorage.TestConnection(connection);

            return Ok();
        }
    }
}
