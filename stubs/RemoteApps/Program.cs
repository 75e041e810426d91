// Stand-in for the remote apps server: start it before the admin, e.g. --urls http://127.0.0.1:5081
namespace RemoteApps
{
    internal static class Programa
    {
        private static void Main(string[] args) => ServidorDeAplicacoes.Criar(args).Run();
    }
}
