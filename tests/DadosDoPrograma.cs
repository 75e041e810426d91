using System.Runtime.CompilerServices;

namespace SyteVel.Tests
{
    /// <summary>
    /// The tests run the program on its own data folder: it is moved aside before they start, and when they end
    /// their records are removed and it is put back as it was.
    /// </summary>
    internal static class DadosDoPrograma
    {
        [ModuleInitializer]
        internal static void AfastarDuranteOsTestes()
        {
            var pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaZo", "SyteVels.Services");
            var afastada = pasta + ".antes-dos-testes";
            // Left by a run that did not end: what stands there now is that run's.
            if (Directory.Exists(pasta) && !Directory.Exists(afastada))
                Directory.Move(pasta, afastada);
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                if (Directory.Exists(pasta))
                    Directory.Delete(pasta, true);
                if (Directory.Exists(afastada))
                    Directory.Move(afastada, pasta);
            };
        }
    }
}
