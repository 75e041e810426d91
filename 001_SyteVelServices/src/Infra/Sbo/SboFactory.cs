/*
 * Pools SAP Business One DI API Company objects and binds each one to the thread that requested
 * it. GetNew returns the Company already bound to the calling thread; failing that, it reuses a
 * free one or creates a new one and binds it. Release disconnects the thread's Company and moves
 * it to the free list, where any thread can pick it up. Both collections are read and changed only
 * under one lock.
 */
using SAPbobsCOM;

namespace SyteVel.Services.Infra.Sbo
{
    public static class SboFactory
    {
        private static readonly Dictionary<int, Company> Dictionary = new();
        private static readonly List<Company> FreeCompanies = [];
        private static object ThisLock = new();

        public static Company GetNew()
        {
            lock (ThisLock)
            {
                var managedThreadId = Thread.CurrentThread.ManagedThreadId;
                if (Dictionary.TryGetValue(managedThreadId, out Company company)) return company;
                if (FreeCompanies.Any())
                {
                    company = FreeCompanies.First();
                    FreeCompanies.Remove(company);
                }
                else
                {
                    company = new CompanyClass();
                }
                Dictionary.Add(managedThreadId, company);
                return company;
            }
        }

        public static void Release()
        {
            lock (ThisLock)
            {
                var managedThreadId = Thread.CurrentThread.ManagedThreadId;
                if (!Dictionary.TryGetValue(managedThreadId, out var company)) return;
                if (company.Connected)
                {
                    company.Disconnect();
                    // Clearing the DTC transaction object means a reused Company carries none over
                    // from its previous thread.
                    if (company.DTCTransactionObject != null) company.DTCTransactionObject = null;
                }

                Dictionary.Remove(managedThreadId);
                FreeCompanies.Add(company);
            }
        }
    }
}
