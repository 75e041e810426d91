/*
 * Declares ApplyTo (Delete 0, Post 1, Put 2), a single-member ServiceTypeEnum, and a generic
 * lister of enumerator entries.
 */
namespace SyteVel.Services.Domain.Enums
{
    public enum ApplyTo
    {
        Delete,
        Post,
        Put
    }

    public enum ServiceTypeEnum
    {
        CONTRACT_WEB
    }

    public interface ITodosOsEnumeradores
    {
        List<BaseParaEnumerador<T>> ObterTodos<T>() where T : new();
    }
}
