/*
 * Manages one shared database connection and transaction, with a reference count so that nested
 * callers can share them. StartTrans adds a reference and opens the connection and transaction
 * only on the first call. Complete commits and releases them only when at most one reference
 * remains. Dispose removes a reference and, once the count reaches zero, rolls back whatever is
 * still open. Each caller is expected to call StartTrans, do its work, then call Complete and
 * Dispose. With two nested callers, the inner Complete does nothing and the inner Dispose drops
 * the count to one. The outer Complete then commits, and the outer Dispose finds nothing left to
 * roll back.
 */
using SyteVel.Services.Domain;
using LinqToDB;
using LinqToDB.Data;

namespace SyteVel.Services.Infra
{
	/// <summary>
	/// IConnectionControl
	/// </summary>
	public sealed class ConnectionControl(IDbConnectionString dbConnectionString) : IConnectionControl
	{
		private DataConnectionTransaction _transactionScope;
		private ContextoDoBanco _dbConnection;
		private readonly IDbConnectionString _dbConnectionString = dbConnectionString;
		private int _referenceCount;

		private object LockObject { get; } = new object();

		public IConnectionControl StartTrans(string dbName = null)
		{
			lock (LockObject)
			{
				// The reference is counted even when a transaction already exists, so every
				// StartTrans needs a matching Dispose.
				AddRef();

				if (_transactionScope == null)
				{
					_dbConnection = DataConnection(dbName);
					_transactionScope = _dbConnection.BeginTransaction();
				}

				return this;
			}
		}

		private void AddRef()
		{
			_referenceCount++;
		}

		private void DeRef()
		{
			lock (LockObject)
			{
				_referenceCount--;

				// A connection taken without StartTrans holds no reference, so the count may fall below zero.
				if (_referenceCount > 0)
					return;

				// A transaction always has its connection; RollBack ends either and disposes the connection.
				if (_dbConnection != null)
					RollBack();
			}
		}

		public void Complete()
		{
			lock (LockObject)
			{
				// Complete does not change the count, so its matching Dispose must still follow.
				if (_referenceCount > 1)
					return;

				_transactionScope?.Commit();
				_transactionScope?.Dispose();

				_dbConnection?.Dispose();
				_dbConnection = null;
				_transactionScope = null;
			}
		}

		private ContextoDoBanco GetNewConnection(string dbName)
		{
			var dbConnectionString = GetDbConnectionStringBy(dbName);
			return new ContextoDoBanco(ConfigureDbConnection(new DataOptions(), dbConnectionString), dbConnectionString);
		}

		private static DataOptions ConfigureDbConnection(DataOptions connBuilder, IDbConnectionString dbConnectionString)
		{
			if (dbConnectionString.IsHana())
			{
				// HANA settings use the ODBC provider name; all others go to SQL Server.
				return connBuilder.UseConnectionString("SapHana.Odbc", dbConnectionString.ConnectionString);
			}
			else
			{
				return connBuilder.UseSqlServer(dbConnectionString.ConnectionString);
			}
		}

		private IDbConnectionString GetDbConnectionStringBy(string dbName)
		{
			var connectionString = new DbConnectionString
			{
				DBProvider = _dbConnectionString.DBProvider,
				DBUser = _dbConnectionString.DBUser,
				DBName = (dbName ?? _dbConnectionString.DBName),
				DBPassword = _dbConnectionString.DBPassword,
				DBHost = _dbConnectionString.DBHost,
				SAPHost = _dbConnectionString.SAPHost,
				SAPUserName = _dbConnectionString.SAPUserName,
				SAPUserPassword = _dbConnectionString.SAPUserPassword,
				InstanceName = _dbConnectionString.InstanceName
			};

			return connectionString;
		}

		public ContextoDoBanco DataConnection(string dbName = null)
		{
			if (_dbConnection == null) _dbConnection = GetNewConnection(dbName);
			// A blank dbName, or one equal to the current database ignoring case, reuses the
			// connection; otherwise the shared connection is switched in place, which affects
			// every holder of it.
			if (string.IsNullOrWhiteSpace(dbName) || string.Equals(_dbConnection.Connection.Database, dbName, StringComparison.InvariantCultureIgnoreCase))
			{
				return _dbConnection;
			}
			else
			{
				_dbConnection.Connection.ChangeDatabase(dbName);
				return _dbConnection;
			}
		}

		public void RollBack()
		{
			_transactionScope?.Rollback();
			_transactionScope?.Dispose();
			_transactionScope = null;
			_dbConnection?.Dispose();
			_dbConnection = null;
		}

		public void Dispose() => Dispose(true);

		/// <summary>
		/// Releases the connection before closing the session.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				DeRef();
			}
		}

        public ContextoDoBanco GetConnectionBy(IDbConnectionString dbConnectionString)
        {
			// This connection is not stored, so it takes no part in the reference count and the
			// caller must dispose it.
			var result = new ContextoDoBanco(ConfigureDbConnection(new DataOptions(), dbConnectionString), dbConnectionString);
			return result;
		}

		~ConnectionControl()
		{
			// The finalizer passes false, so it releases nothing.
			Dispose(false);
		}
	}
}
