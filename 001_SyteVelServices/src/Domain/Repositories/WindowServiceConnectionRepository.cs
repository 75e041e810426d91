/*
 * Manages saved ServiceConnection records in a LiteDB repository: reading one by id, listing with
 * filters and paging, adding, updating and deleting. Add and Update share one path: validate,
 * normalise the host and Service Layer addresses, then run TestConnection, and only then encrypt
 * the passwords and write the record. TestConnection checks the database, then the SAP login, then
 * the Service Layer login, and the first failure throws and stops the rest. Passwords are stored
 * encrypted through CryptoHelper and come back decrypted only when a caller asks for them.
 */
using FluentValidation;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Enums;
using SyteVel.Services.Domain.Extensions.LiteDbQueries;
using SyteVel.Services.Domain.Requests;
using SyteVel.Services.Domain.Sbo;
using SyteVel.Services.Domain.Security;
using SyteVel.Services.Extentions;
using SyteVel.Services.Infra.Sbo;
using Microsoft.Extensions.DependencyInjection;

namespace SyteVel.Services.Domain.Repositories;

public class WindowServiceConnectionRepository
{
    private readonly IValidator<ServiceConnection> _validator;
    private readonly IServiceProvider _serviceProvider;
    private readonly RepositorioLiteDb<ServiceConnection> _serviceConnetionLiteDbRepositorio;
    /// <summary>
    /// Format text with {0} replaced by the requested id; GetById uses it when no record is found.
    /// </summary>
    private const string NotFoundMessage = "A conexão [{0}] não existe no banco de dados!";

    public WindowServiceConnectionRepository(IValidator<ServiceConnection> validator, IServiceProvider serviceProvider, RepositorioLiteDb<ServiceConnection> serviceConnetionLiteDbRepositorio)
    {
        _validator = validator;
        _serviceProvider = serviceProvider;
        _serviceConnetionLiteDbRepositorio = serviceConnetionLiteDbRepositorio;
    }
    /// <summary>
    /// When withPassword is false, both password fields are replaced by empty strings, so the
    /// stored encrypted values are not returned; when true, both are decrypted.
    /// </summary>
    public ServiceConnection GetBy(string id, bool withPassword = false)
    {
        var connection = GetById(id);
        connection.DBPassword = withPassword ? CryptoHelper.DecryptString(connection.DBPassword) : string.Empty;
        connection.SAPUserPassword = withPassword ? CryptoHelper.DecryptString(connection.SAPUserPassword) : string.Empty;
        return connection;
    }

    private ServiceConnection GetById(string id)
    {
        var serviceConnection = _serviceConnetionLiteDbRepositorio.ObterPorId(id);
        // A missing id throws instead of returning null, so every caller of GetById can use the
        // result directly.
        if (serviceConnection == null) throw new NullReferenceException(string.Format(NotFoundMessage, id));
        return serviceConnection;
    }

    /// <summary>
    /// Changes the object it is given: it normalises the addresses and may overwrite the password
    /// fields with the decrypted stored values.
    /// </summary>
    public void TestConnection(ServiceConnection connection)
    {
        FormatarServiceConnectionSeNecessario(connection);

        // For an existing record whose password was not changed on screen, the incoming field does
        // not hold the real password (GetBy blanks it), so the stored one is decrypted for the
        // test.
        if (!connection.IsNewRecord() && !connection.ChangePassword)
        {
            connection.DBPassword = GetDecryptedDbPasswordBy(connection.Id);
        }
        if (!connection.IsNewRecord() && !connection.ChangeSapUserPassword)
        {
            connection.SAPUserPassword = GetDecryptedUserSapPasswordBy(connection.Id);
        }

        // Example: SAPHost "srv01" with InstanceName "SQL2019" gives "srv01\SQL2019". The
        // normalising step above has already removed the instance from SAPHost, so it is not added
        // twice.
        var dbConnectionStringObj = new DbConnectionString
        {
            DBProvider = connection.DBProvider,
            DBName = connection.DBName,
            DBHost = connection.ServerName,
            DBUser = connection.DBUser,
            DBPassword = connection.DBPassword,
            SAPHost = string.IsNullOrEmpty(connection.InstanceName) ? connection.SAPHost :
            connection.SAPHost + @"\" + connection.InstanceName,
            SAPUserName = connection.SAPUserName,
            SAPUserPassword = connection.SAPUserPassword,
            InstanceName = connection.InstanceName
        };
        
        // SLDServer is set only when one was entered; otherwise the DbConnectionString keeps its
        // own value.
        if (!string.IsNullOrEmpty(connection.SLDServer)) dbConnectionStringObj.SLDServer = connection.SLDServer;

        var type = typeof(IConnectionControl);
        // Throws if no IConnectionControl is registered, before any test runs.
        var connectionControl = (IConnectionControl?)_serviceProvider.GetService(type) ?? throw new Exception("Não foi possível obter o serviço " + type.Name);
        
        // Order matters: the database is checked first, and each test throws on failure, so the
        // later tests are skipped.
        TestDbConnection(dbConnectionStringObj, connectionControl);
        TestSapConnection(dbConnectionStringObj, connectionControl, connection);
        TestServiceLayerConnection(connection);
    }

    private static void TestSapConnection(DbConnectionString dbConnectionStringObj, IConnectionControl connectionControl, ServiceConnection connection)
    {
        // Connections flagged not to use SAP skip this test.
        if (connection.NaoUsarConexaoComSap) return;
        try
        {
            var contextoDoBanco = connectionControl.GetConnectionBy(dbConnectionStringObj);
            // The SboCompany is disposed when the try block ends, whether or not the test
            // succeeds.
            using var sapConnection = new SboCompany(true);
            sapConnection.TestConnection(contextoDoBanco);
        }
        catch (Exception ex)
        {
            // The original error is kept as the inner exception.
            throw new Exception("O teste de conexão com o SAP falhou!", ex);
        }
    }

    private void TestServiceLayerConnection(ServiceConnection serviceConnection)
    {
        try
        {
            // Skipped when the Service Layer is flagged unavailable or SAP is not used. Because
            // this check sits inside the try, even a missing IServiceLayerApi registration below
            // is wrapped by the catch.
            if (serviceConnection.ServiceLayerNaoDisponivel || serviceConnection.NaoUsarConexaoComSap) return;
            var serviceLayerApi = _serviceProvider.GetRequiredService<IServiceLayerApi>();
            var request = new LoginRequest()
            {
                AmbienteDoSap = serviceConnection,
                UsuarioESenha = new UsuarioDoSap()
                {
                    CompanyDb = serviceConnection.DBName ?? string.Empty,
                    Password = serviceConnection.SAPUserPassword ?? string.Empty,
                    UserName = serviceConnection.SAPUserName ?? string.Empty,
                }
            };
            // Blocks until the asynchronous login finishes; a failed login surfaces here as an
            // exception and is wrapped below.
            var sessionContext = serviceLayerApi.Login(request).Result;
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
            var contextoDoBanco = connectionControl.GetConnectionBy(dbConnectionStringObj);
            // Beginning and committing an empty transaction forces a real round trip, so bad
            // credentials or an unreachable host fail here.
            using var transaction = contextoDoBanco.BeginTransaction();
            transaction.Commit();
        }
        catch (Exception ex)
        {
            throw new Exception("O teste de conexão com o banco de dados falhou!" + $"\n Erro : {ex.Message}", ex);
        }
    }
    /// <summary>
    /// Reads the stored record again and decrypts its database password.
    /// </summary>
    private string GetDecryptedDbPasswordBy(string id)
    {
        var connection = GetById(id);
        return CryptoHelper.DecryptString(connection.DBPassword);
    }

    private string GetDecryptedUserSapPasswordBy(string id)
    {
        var connection = GetById(id);
        return CryptoHelper.DecryptString(connection.SAPUserPassword);
    }

    public void Delete(string id)
    {
        // Validation runs on an object carrying only the id, using the Delete rule set.
        _validator.ValidateAndThrowIfNeeded(new ServiceConnection { Id = id }, ApplyTo.Delete);
        _serviceConnetionLiteDbRepositorio.Remover(id);
    }

    public List<ServiceConnection> GetAll(ServiceConnectionFilters filtros)
    {
        var query = _serviceConnetionLiteDbRepositorio.ObterQuery();

        // A null ProvedorDb makes this comparison false, so both null and -1 mean no provider
        // filter.
        if (filtros.ProvedorDb > -1)
        {
            query = query.WithProvider(filtros.ProvedorDb!.Value);
        }
        // Whitespace-only text is ignored, but a non-blank value is passed on untrimmed.
        if (!string.IsNullOrEmpty(filtros.Nome?.Trim()))
        {
            query = query.WithName(filtros.Nome);
        }
        if (!string.IsNullOrEmpty(filtros.Servidor?.Trim()))
        {
            query = query.WithServer(filtros.Servidor);
        }
        // Paging is applied before the results are materialised; afterwards both passwords are
        // cleared on each item.
        var response = query.WithPagination(filtros).ToList().Select(x => GetConnectionWithoutPassword(x));
        return response.ToList();
    }

    private static ServiceConnection GetConnectionWithoutPassword(ServiceConnection x)
    {
        x.DBPassword = string.Empty;
        x.SAPUserPassword = string.Empty;
        return x;
    }
    /// <summary>
    /// Passwords are still plain text during the test and are encrypted only after it passes, just
    /// before the new Guid id is assigned and the record is inserted.
    /// </summary>
    public void Add(ServiceConnection connection)
    {
        _validator.ValidateAndThrowIfNeeded(connection, ApplyTo.Post);
        FormatarServiceConnectionSeNecessario(connection);
        TestConnection(connection);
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
        // When the password flags are false, the stored encrypted values are reused, so the
        // decrypted values that TestConnection placed on the object are not saved.
        connection.DBPassword = GetEncryptedPasswordBy(connection);
        connection.SAPUserPassword = GetEncryptedSapUserPasswordBy(connection);
        _serviceConnetionLiteDbRepositorio.Atualizar(connection);
    }

    private string GetEncryptedPasswordBy(ServiceConnection connection)
    {
        var serviceConnection = GetById(connection.Id);
        // caso a senha tenha sido mudada em tela, então precisa ser encriptada
        return connection.ChangePassword
            ? CryptoHelper.EncryptString(connection.DBPassword) : serviceConnection.DBPassword;
    }
    
    private string GetEncryptedSapUserPasswordBy(ServiceConnection connection)
    {
        var serviceConnection = GetById(connection.Id);
        // caso a senha tenha sido mudada em tela, então precisa ser encriptada
        return connection.ChangeSapUserPassword
            ? CryptoHelper.EncryptString(connection.SAPUserPassword) : serviceConnection.SAPUserPassword;
    }

    /// <summary>
    /// Removes the instance name from both hosts. Example: SAPHost "srv01\SQL2019" with instance
    /// "SQL2019" becomes "srv01\", and then "srv01" once backslashes are removed. Every occurrence
    /// of the instance text, every "//" and every backslash are removed, not only a trailing
    /// "\instance".
    /// </summary>
    private void FormatarServiceConnectionSeNecessario(ServiceConnection connection)
    {
        var sapHost = connection.SAPHost?.Trim() ?? string.Empty;
        var serverHost = connection.ServerName?.Trim() ?? string.Empty;
        var instanceName = connection.InstanceName?.Trim() ?? string.Empty;
            
        if (!string.IsNullOrEmpty(instanceName) && sapHost.Contains(instanceName))
        {
            connection.SAPHost = sapHost
                .Replace(instanceName, "")
                .Replace("//", "")
                .Replace(@"\", "");
        }

        if (!string.IsNullOrEmpty(instanceName) && serverHost.Contains(instanceName))
        {
            connection.ServerName = serverHost
                .Replace(instanceName, "")
                .Replace("//", "")
                .Replace(@"\", "");
        }
        
        CompletarServiceLayerSeNecessario(connection);
    }

    private static void CompletarServiceLayerSeNecessario(ServiceConnection connection)
    {
        var serviceLayer = connection.ServiceLayer?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(serviceLayer) || serviceLayer.Contains("/b1s")) return;
        // Safe to index because the empty case has already returned.
        var endOfLine = serviceLayer.Substring(serviceLayer.Length - 1, 1);
        if (endOfLine.Equals("/"))
        {
            serviceLayer = serviceLayer[..^1];
        }
        connection.ServiceLayer = serviceLayer + "/b1s/v1";
    }
}
