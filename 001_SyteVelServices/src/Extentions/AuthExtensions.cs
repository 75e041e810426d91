/*
 * Builds a UserClaims from a principal by reading the first claim of each expected type, so any
 * later claim of the same type is ignored; a null principal throws UserClaimsNotFoundException
 * instead of giving an empty result.
 */
using System.Security.Authentication;
using System.Security.Claims;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Exceptions;
using SyteVel.Services.Domain.Security;

namespace SyteVel.Services.Extentions
{
    public static class AuthExtensions
    {
        public static UserClaims GetUserClaims(this ClaimsPrincipal? claims)
        {
            if (claims == null) throw new UserClaimsNotFoundException();

            var auth = new UserClaims
            {
                UserFullName = claims.Claims.FirstOrDefault(x => x.Type == "UserFullName")?.Value ?? string.Empty,
                UserId = (claims.Claims.FirstOrDefault(x => x.Type == "UserId")?.Value ??"0").To<int>(),
                UserName = claims.Claims.FirstOrDefault(x => x.Type=="UserName")?.Value ?? string.Empty,
                Password = CryptoHelper.DecryptString(claims.Claims.FirstOrDefault(x => x.Type == "Password")?.Value ?? string.Empty),
            };

            return auth;
        }
    }
}
