/*
 * Issues admin API tokens after checking Windows administrator credentials, and lets admin
 * controllers read those credentials back from the request's claims. Authenticate rejects a blank
 * user or password, calls AuthenticateAdminUser, then returns the token from GenerateToken.
 * GetWindowCredentials expects claims named Usuario and Senha, and throws when either is missing
 * or the user is not authenticated.
 */
using SyteVel.Services.Domain;
using SyteVel.Services.Domain.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SyteVel.Services.Controllers
{
    [ApiController]
    [Route("api-admin/[controller]")]
    public class AuthController : BaseAdminController
    {
        [AllowAnonymous]
        [HttpPost]
        public OkObjectResult Authenticate([FromBody] WindowLoginDto login)
        {
            // Trim makes whitespace-only values count as empty, and a null body also ends here
            // through the null-conditionals.
            if (string.IsNullOrEmpty(login?.Usuario?.Trim()) ||
                string.IsNullOrEmpty(login?.Senha?.Trim()))
            {
                throw new Exception("É necessário informar o usuário/senha do administrador do windows!");
            }

            // The token is built from the whole login object, and only after this check returns.
            WindowServiceHelper.AuthenticateAdminUser(login.Usuario, login.Senha);
            var token = WindowTokenHelper.GenerateToken(login);
            return Ok(new { Token = token });
        }
    }

    public class BaseAdminController : ControllerBase
    {
        public WindowLoginDto GetWindowCredentials()
        {
            if (HttpContext?.User?.Claims == null)
            {
                throw new Exception("O usuário administrador do windows não está autenticado!");    
            }

            var claims = HttpContext.User.Claims;
            // Having claims is not enough; the identity must also report itself as authenticated.
            if (HttpContext?.User?.Identity?.IsAuthenticated != true)
                throw new Exception("O usuário administrador do windows não está autenticado!");

            var windowLoginDto = new WindowLoginDto
            {
                Usuario = claims.ToArray().FirstOrDefault(x => x.Type == "Usuario")?.Value ??
                          throw new Exception("O usuário administrador do windows não está autenticado!"),
                Senha = claims.ToArray().FirstOrDefault(x => x.Type == "Senha")?.Value ??
                        throw new Exception("O usuário administrador do windows não está autenticado!")
            };

            return windowLoginDto;
        }
    }
}
