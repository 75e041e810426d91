/*
 * Wraps the SAP Business One DI API Company that SboFactory binds to the current thread. With
 * disposeOnUsing false, Dispose leaves the Company bound to the thread, so later instances on that
 * thread get the same object. With true, Dispose disconnects it, returns it to the factory's free
 * pool and clears the reference.
 */
using System.Runtime.InteropServices;
using log4net;
using SAPbobsCOM;

namespace SyteVel.Services.Infra.Sbo
{
    public class SboCompany : IDisposable
    {
        private readonly bool _disposeOnUsing;
        public Company Company { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(typeof(SboCompany));

        public SboCompany(bool disposeOnUsing = false)
        {
            Log.DebugFormat("Nova instancia da SAPbobsCOM.Company");
            Company = SboFactory.GetNew();
            _disposeOnUsing = disposeOnUsing;
        }

        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        public void FlushMemory()
        {
        }

        public void Dispose()
        {
            if (_disposeOnUsing)
            {
                if (Company == null)
                {
                    Log.Debug("Company Is Null In Disposed");
                    return;
                }

                lock (Company)
                {
                    Log.Info("Chamada para limpeza de Memória não gerenciado");
                    if (Company.Connected) Company.Disconnect();

                    // Release looks up the Company by the calling thread, so Dispose must run on
                    // the thread that created this instance, or Release acts on whatever Company
                    // that thread holds.
                    SboFactory.Release();
                    Company = null;
                    Log.Debug("Company Disposed");
                }
            }
        }
    }
}
