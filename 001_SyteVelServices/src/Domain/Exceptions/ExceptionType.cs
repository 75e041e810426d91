/*
 * Defines four message kinds, from Success 0 through Information 3, by implicit numbering.
 */
namespace SyteVel.Services.Domain.Exceptions
{
    public enum ExceptionType
    {
        Success,
        Error,
        Warning,
        Information
    }
}
