/*
 * Asynchronous login against the SAP Business One Service Layer, yielding a session context.
 */
using System.Threading.Tasks;

namespace SyteVel.Services.Domain.Sbo
{
    public interface IServiceLayerApi
    {
        Task<SessionContext> Login(LoginRequest loginRequest);
    }
}
