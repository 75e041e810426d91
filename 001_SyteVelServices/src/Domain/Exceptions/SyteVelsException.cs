namespace SyteVel.Services.Domain.Exceptions
{
    public class SyteVelsException(string message) : Exception(message)
    {
    }

    public class UserClaimsNotFoundException() : Exception("As informações do usuário autenticado não foram encontradas!")
    {
    }
}
