using B1SLayer;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Sbo;

namespace SyteVel.Services.Infra.Sbo
{
	public class ServiceLayerApi : IServiceLayerApi
	{
        /// <summary>
        /// Logs in to the Service Layer with the SAP settings in the request, then stores the
        /// session id, version and timeout on the request's own UsuarioESenha object; the returned
        /// SessionContext wraps that same object, so the caller's request is changed too.
        /// </summary>
        public async Task<SessionContext> Login(LoginRequest loginRequest)
		{
			var slConn = GetSl(loginRequest.AmbienteDoSap);
			var response = await slConn.LoginAsync();
            loginRequest.UsuarioESenha.SessionId = response.SessionId;
            loginRequest.UsuarioESenha.Version = response.Version;
            loginRequest.UsuarioESenha.SessionTimeout = response.SessionTimeout; 

            return new SessionContext()
			{
				Usuario = loginRequest.UsuarioESenha,
			};
        }

        private SLConnection GetSl(ServiceConnection dbConnection)
		{
			// Arguments are the Service Layer URL, company database, user and password, in that
			// order.
			var result = new SLConnection(dbConnection.ServiceLayer, dbConnection.DBName, dbConnection.SAPUserName, dbConnection.SAPUserPassword);
			return result;
		}

	}
}
