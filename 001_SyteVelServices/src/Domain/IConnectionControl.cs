/*
 * Declares transaction control (start, complete, roll back) and access to database contexts by
 * optional name or by connection settings; it is disposable.
 */
namespace SyteVel.Services.Domain
{
    public interface IConnectionControl : IDisposable
    {
        void Complete();
        void RollBack();

        IConnectionControl StartTrans(string dbName = null);

        ContextoDoBanco DataConnection(string dbName = null);

        ContextoDoBanco GetConnectionBy(IDbConnectionString dbConnectionString);
    }
}
