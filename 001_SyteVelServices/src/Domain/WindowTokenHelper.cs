using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Dtos;

namespace SyteVel.Services.Domain
{
    /// <summary>
    /// Issues the admin JWT, signed with Jwt:Key and issued by Jwt:Issuer, the values that Program.cs validates.
    /// </summary>
    public static class WindowTokenHelper
    {
        public static IConfiguration Configuracao { get; set; }

        public static string GenerateToken(WindowLoginDto login)
        {
            var chave = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuracao["Jwt:Key"]));
            var claims = new[]
            {
                new Claim("Usuario", login.Usuario),
                new Claim("Senha", login.Senha),
                new Claim("UserName", login.Usuario),
                new Claim("UserFullName", login.Usuario),
                new Claim("Password", CryptoHelper.EncryptString(login.Senha))
            };
            var token = new JwtSecurityToken(
                issuer: Configuracao["Jwt:Issuer"],
                audience: Configuracao["Jwt:Issuer"],
                claims: claims,
                expires: DateTime.UtcNow.AddHours(Configuracao.GetValue("Jwt:ExpiracaoEmHoras", 8)),
                signingCredentials: new SigningCredentials(chave, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
