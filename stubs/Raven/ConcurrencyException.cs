// Stand-in for the one type of the RavenDB document-store client that the build needs (not served on net10.0).
// ExtensaoDeDetalhesDeProblemas tests for it; nothing here throws it.
namespace Raven.Client.Exceptions
{
    public class ConcurrencyException : Exception
    {
        public ConcurrencyException(string message) : base(message) { }
    }
}
