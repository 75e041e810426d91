using System.ServiceProcess;
using FluentValidation;
using SyteVel.Client.Helpers;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Enums;
using SyteVel.Services.Domain.Exceptions;
using SyteVel.Services.Domain.Helper;
using SyteVel.Services.Domain.Requests;
using SyteVel.Services.Domain.Security;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using SyteVel.Services.Extentions;

using SyteVel.Services.Domain.Sbo;
using SyteVel.Services.Domain.Extensions.LiteDbQueries;
using SyteVel.Services.Infra.Sbo;
using SyteVel.Services.Infra.Extensions;
using B1SLayer;
using SyteVel.Services.Domain.Validator;
using LiteDB;

namespace SyteVel.Services.Domain.Repositories
{
    public class WindowServiceConnectionRepository
    {
        private readonly IValidator<ServiceConnection> _validator;
        private readonly IServiceProvider _serviceProvider;
        private readonly RepositorioLiteDb<ServiceConnection> _serviceConnetionLiteDbRepositorio;
        private const string NOT_FOUND_MESSAGE = "A conexão [{0}] não existe no banco de dados!";
        public WindowServiceConnectionRepository(IValidator<ServiceConnection> validator, IServiceProvider serviceProvider, RepositorioLiteDb<ServiceConnection> serviceConnetionLiteDbRepositorio)
        {
            _validator = validator;
            _serviceProvider = serviceProvider;
            _serviceConnetionLiteDbRepositorio = serviceConnetionLiteDbRepositorio;
        }

        public ServiceConnection GetBy(string id, bool withPassword = false)
        {
            var connection = GetById(id);
            // Passwords are decrypted only on request. Otherwise they are returned empty so stored
            // ciphertext never reaches the caller.
            connection.DBPassword = withPassword ? CryptoHelper.DecryptString(connection.DBPassword) : string.Empty;
            connection.SAPUserPassword = withPassword ? CryptoHelper.DecryptString(connection.SAPUserPassword) : string.Empty;
            return connection;
        }

        private ServiceConnection GetById(string id)
        {
            var connection = _serviceConnetionLiteDbRepositorio.ObterPorId(id);
            // A missing id is reported as NullReferenceException carrying the not-found message,
            // and callers depend on this exception type.
            if (connection == null)
                throw new NullReferenceException(string.Format(NOT_FOUND_MESSAGE, id));
            return connection;
        }

        public void TestConnection(ServiceConnection connection)
        {
            FormatarServiceConnectionSeNecessario(connection);

            // A stored profile whose password was not changed arrives with an empty password, as
            // GetBy and GetAll blank it. The stored value is decrypted so the test logs in with
            // the real credentials.
            if (!connection.IsNewRecord() && !connection.ChangePassword)
            {
                connection.DBPassword = GetDecryptedDbPasswordBy(connection.Id);
            }

            if (!connection.IsNewRecord() && !connection.ChangeSapUserPassword)
            {
                connection.SAPUserPassword = GetDecryptedUserSapPasswordBy(connection.Id);
            }

            DbConnectionString dbConnectionStringObj = new DbConnectionString
            {
                DBProvider = connection.DBProvider,
                DBName = connection.DBName,
                DBHost = connection.ServerName,
                DBUser = connection.DBUser,
                DBPassword = connection.DBPassword,
                SAPHost = string.IsNullOrEmpty(connection.InstanceName) ? connection.SAPHost : $"{connection.SAPHost}\\{connection.InstanceName}",
                SAPUserName = connection.SAPUserName,
                SAPUserPassword = connection.SAPUserPassword,
                InstanceName = connection.InstanceName
            };

            var type = typeof(IConnectionControl);
            var connectionControl = _serviceProvider.GetService(type) as IConnectionControl ?? throw new Exception($"Não foi possível obter o serviço {type.Name}");

            // The order runs database, then SAP company, then service layer. The first failure
            // throws and the later checks do not run, so nothing is saved.
            TestDbConnection(dbConnectionStringObj, connectionControl); 
            TestSapConnection(dbConnectionStringObj, connectionControl);
            TestServiceLayerConnection(connection);
        }

        private static void TestSapConnection(DbConnectionString dbConnectionStringObj, IConnectionControl connectionControl)
        {
            try
            {
                ContextoDoBanco context = connectionControl.GetConnectionBy(dbConnectionStringObj);
                // The SboCompany is disposed right after the test so the SDK session does not stay
                // open.
                using (SboCompany _sboCompanyCore = new SboCompany(true))
                {
                    _sboCompanyCore.TestConnection(context);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("O teste de conexão com o SAP falhou!", ex);
            }
        }

        private void TestServiceLayerConnection(ServiceConnection serviceConnection)
        {
            try
            {
                // The service layer check is skipped when the profile marks it unavailable.
                if (serviceConnection.ServiceLayerNaoDisponivel)
                    return;

                var serviceLayerService = _serviceProvider.GetRequiredService<IServiceLayerApi>();

                var loginRequest = new LoginRequest
                {
                    AmbienteDoSap = serviceConnection,
                    UsuarioESenha = new UsuarioDoSap()
                    {
                        CompanyDb = serviceConnection.DBName ?? string.Empty,
                        Password = serviceConnection.SAPUserPassword ?? string.Empty,
                        UserName = serviceConnection.SAPUserName ?? string.Empty
                    }
                };

                // Blocks on the async login. A failed login surfaces as an exception wrapped by
                // the catch.
                var response = serviceLayerService.Login(loginRequest).Result;
            }
            catch (Exception ex)
            {
                throw new Exception("O teste de conexão com a Service Layer!", ex);
            }
        }

        private static void TestDbConnection(DbConnectionString dbConnectionStringObj, IConnectionControl connectionControl)
        {
            try
            {
                ContextoDoBanco context = connectionControl.GetConnectionBy(dbConnectionStringObj);
                // Opening and committing an empty transaction proves the database accepts the
                // connection and credentials.
                using (var transaction = context.BeginTransaction())
                {
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"O teste de conexão com o banco de dados falhou!\n Erro : { ex.Message}", ex);
            }
        }

        private string GetDecryptedDbPasswordBy(string id)
        {
            var serviceConnection = GetById(id);
            return CryptoHelper.DecryptString(serviceConnection.DBPassword);
        }

        private string GetDecryptedUserSapPasswordBy(string id)
        {
            var serviceConnection = GetById(id);
            return CryptoHelper.DecryptString(serviceConnection.SAPUserPassword);
        }

        public void Delete(string id)
        {
            // A stub holding only the Id is enough for the delete rule set.
            var connection = new ServiceConnection { Id = id };
            _validator.ValidateAndThrowIfNeeded(connection, ApplyTo.Delete);
            _serviceConnetionLiteDbRepositorio.Remover(id);
        }

        public List<ServiceConnection> GetAll(ServiceConnectionFilters filtros)
        {
            ILiteQueryable<ServiceConnection> query = _serviceConnetionLiteDbRepositorio.ObterQuery();

            // A provider below zero means no provider filter. A null value fails the comparison
            // and also disables the filter.
            if (filtros.ProvedorDb > -1)
                query = query.WithProvider(filtros.ProvedorDb.GetValueOrDefault());

            // Whitespace-only name or server filters are ignored. A non-blank filter is passed on
            // untrimmed.
            if (!string.IsNullOrEmpty(filtros.Nome?.Trim()))
            {
                query = query.WithName(filtros.Nome);
            }
            if (!string.IsNullOrEmpty(filtros.Servidor?.Trim()))
            {
                query = query.WithServer(filtros.Servidor);
            }

            // Pagination runs in the database query. Passwords are blanked after loading, for the
            // current page only.
            var returnList = query.WithPagination(filtros).ToList().Select(x => GetConnectionWithoutPassword(x));

            return returnList.ToList();
        }

        private static ServiceConnection GetConnectionWithoutPassword(ServiceConnection x)
        {
            x.DBPassword = string.Empty;
            return x;
        }

        public void Add(ServiceConnection connection)
        {
            _validator.ValidateAndThrowIfNeeded(connection, ApplyTo.Post);

            FormatarServiceConnectionSeNecessario(connection);

            TestConnection(connection);

            // The Id is assigned after the test, so IsNewRecord still holds during TestConnection
            // and the stored-password lookup is skipped.
            connection.Id = Guid.NewGuid().ToString();
            connection.DBPassword = CryptoHelper.EncryptString(connection.DBPassword);
            connection.SAPUserPassword = CryptoHelper.EncryptString(connection.SAPUserPassword);
            _serviceConnetionLiteDbRepositorio.Incluir(connection);
        }

        public void Update(ServiceConnection connection)
        {
            _validator.ValidateAndThrowIfNeeded(connection, ApplyTo.Put);

            FormatarServiceConnectionSeNecessario(connection);

            TestConnection(connection);

            // The passwords are encrypted only after TestConnection, which needs them in plain
            // text. Reordering these steps would test with ciphertext.
            connection.DBPassword = GetEncryptedPasswordBy(connection);
            connection.SAPUserPassword = GetEncryptedSapUserPasswordBy(connection);
            _serviceConnetionLiteDbRepositorio.Atualizar(connection);
        }

        private string GetEncryptedPasswordBy(ServiceConnection connection)
        {
            var serviceConnection = GetById(connection.Id);
            // Without ChangePassword the incoming DBPassword is the blanked or decrypted copy, so
            // the encrypted value already stored is kept unchanged.
            return connection.ChangePassword ? CryptoHelper.EncryptString(connection.DBPassword) : serviceConnection.DBPassword;
        }

        private string GetEncryptedSapUserPasswordBy(ServiceConnection connection)
        {
            var serviceConnection = GetById(connection.Id);
            return connection.ChangeSapUserPassword ? CryptoHelper.EncryptString(connection.SAPUserPassword) : serviceConnection.SAPUserPassword;
        }

        private void FormatarServiceConnectionSeNecessario(ServiceConnection connection)
        {
            var sapHost = connection.SAPHost?.Trim() ?? string.Empty;
            var serverName = connection.ServerName?.Trim() ?? string.Empty;
            var instanceName = connection.InstanceName?.Trim() ?? string.Empty;

            if (!string.IsNullOrEmpty(instanceName) && sapHost.Contains(instanceName))
            {
                // Strips the instance name and any "//" or backslash separators so SAPHost holds
                // only the host; TestConnection joins host and instance again. For example
                // "srv\\INST" with instance "INST" becomes "srv". Every occurrence of the instance
                // text is removed, including inside the host name itself.
                connection.SAPHost = sapHost.Replace(instanceName, "").Replace("//", "").Replace("\\", "");
            }

            if (!string.IsNullOrEmpty(instanceName) && serverName.Contains(instanceName))
            {
                connection.ServerName = serverName.Replace(instanceName, "").Replace("//", "").Replace("\\", "");
            }

            CompletarServiceLayerSeNecessario(connection);
        }

        private static void CompletarServiceLayerSeNecessario(ServiceConnection connection)
        {
            var serviceLayer = connection.ServiceLayer?.Trim() ?? string.Empty;

            // An empty value or one already holding "/b1s" is left as is, which makes repeated
            // calls from Add, Update and TestConnection idempotent.
            if (string.IsNullOrEmpty(serviceLayer) || serviceLayer.Contains(@"/b1s"))
                return;

            var caractendoExiste = serviceLayer.Substring(serviceLayer.Length - 1, 1);

            if (caractendoExiste.Equals("/"))
                serviceLayer = serviceLayer.Substring(0, serviceLayer.Length - 1);

            connection.ServiceLayer = $"{serviceLayer}/b1s/v1";
        }
    }
}
