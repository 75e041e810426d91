/*
 * Manages the Windows services built from stored service records: it creates, edits and deletes
 * the records in LiteDB, then installs, configures, starts, stops and uninstalls the matching
 * Windows service. The service is registered by running the SC tool elevated, and the logon
 * account is set afterwards through WMI. Passwords are stored encrypted and decrypted just before
 * Windows needs them. Every record read through GetById is enriched with its live Windows status
 * and a default group. Each action writes its outcome into that service's own LiteDB event log,
 * which GetLog and ExportLog later read back with filters.
 */
using FluentValidation;
using SyteVel.Client;
using SyteVel.Client.InfrasLiteDb;
using SyteVel.Client.LiteDbLoggers;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain.Apps;
using SyteVel.Services.Domain.Dtos;
using SyteVel.Services.Domain.Enums;
using SyteVel.Services.Domain.Extensions;
using SyteVel.Services.Domain.Extensions.LiteDbQueries;
using SyteVel.Services.Domain.Models;
using SyteVel.Services.Domain.Requests;
using SyteVel.Services.Domain.Security;
using SyteVel.Services.Extentions;
using LiteDB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;

#nullable enable
namespace SyteVel.Services.Domain.Repositories
{
  /// <summary>
  /// The status number is 0 when no Windows service exists for the record, and otherwise a
  /// ServiceControllerStatus value, so later steps branch on it.
  /// </summary>
  public class WindowServiceRepository
  {
    private readonly WindowServiceConnectionRepository _serviceConnectionStorage;
    private readonly IValidator<Service> _validator;
    private readonly ServicoDeAplicaoes _servicoDeAplicaoes;
    private readonly IServicoDeArquivo _servicoDeArquivo;
    private readonly RepositorioLiteDb<Service> _serviceLiteDbRepositorio;
    /// <summary>
    /// Does not clash with ServiceControllerStatus, whose values start at 1 (Stopped).
    /// </summary>
    public const int NOT_INSTALLED = 0;
    public const string Default_Group = "Geral";
    /// <summary>
    /// Format placeholder {0} receives the requested id.
    /// </summary>
    private const string NOT_FOUND_MESSAGE = "Não existe o serviço [{0}] cadastrado.";

    public WindowServiceRepository(
      WindowServiceConnectionRepository serviceConnectionStorage,
      IValidator<Service> validator,
      ServicoDeAplicaoes servicoDeAplicaoes,
      IServicoDeArquivo servicoDeArquivo,
      RepositorioLiteDb<Service> serviceLiteDbRepositorio)
    {
      this._serviceConnectionStorage = serviceConnectionStorage;
      this._validator = validator;
      this._servicoDeAplicaoes = servicoDeAplicaoes;
      this._servicoDeArquivo = servicoDeArquivo;
      this._serviceLiteDbRepositorio = serviceLiteDbRepositorio;
    }

    public Service GetBy(string id)
    {
      return this.GetById(id);
    }

    /// <summary>
    /// Used when no service session is active: builds an unsaved Service that holds only the
    /// connection settings read from the Connection section of configuration.
    /// </summary>
    private Service GetServiceFromConfig(
      IConfiguration config)
    {
      return new Service()
      {
        Connection = new ServiceConnection()
        {
          ServerName = config["Connection:DBHost"],
          DBName = config["Connection:DBName"],
          DBUser = config["Connection:DBUser"],
          DBPassword = config["Connection:DBPassword"],
          SAPUserName = config["Connection:SAPUserName"],
          SAPUserPassword = config["Connection:SAPUserPassword"],
          SAPHost = config["Connection:SAPHost"],
          DBProvider = config["Connection:DBProvider"].To<int>()
        }
      };
    }

    /// <summary>
    /// New records go through the add path, which encrypts the checked password; existing records
    /// go through the update path, which can reuse the stored password.
    /// </summary>
    public void AuthenticateUser(Service service)
    {
      if (service.IsNewRecord())
        this.AuthenticateUserOnAdd(service);
      else
        this.AuthenticateUserOnUpdate(service);
    }

    /// <summary>
    /// The name filter applies only when Nome is not blank after trimming; pagination is applied in
    /// the LiteDB query, and each returned record then queries Windows for its live status.
    /// </summary>
    public List<Service> GetAll(ServiceFilters filters)
    {
      using (LiteDatabase database = new InfraLiteDb().GetDatabase())
      {
        ILiteCollection<Service> collection = database.GetCollection<Service>();
        ILiteQueryable<Service> source = collection.Query();
        if (!string.IsNullOrEmpty(filters.Nome?.Trim()))
          source = source.WithName(filters.Nome);
        return source.WithPagination(filters).ToList().Select(x => WindowServiceRepository.GetServiceWithStatusAndGroup(x)).ToList();
      }
    }

    /// <summary>
    /// Validates with the "stop" rule set before the try, so validation errors reach the caller
    /// unlogged; failures of the stop itself are logged to the service's log and rethrown with a
    /// readable message.
    /// </summary>
    public void Stop(Service service)
    {
      this._validator.ValidateAndThrowIfNeeded(service, "stop");
      try
      {
        WindowServiceHelper.StopService(WindowServiceRepository.GetWindowServiceName(service.Id));
      }
      catch (Exception ex)
      {
        string mensagem = "Não foi possível parar o serviço [" + service.Name + "]";
        this.CriarLog(service, mensagem, ex);
        throw new Exception(mensagem, ex);
      }
    }

    public void Uninstall(Service service)
    {
      this._validator.ValidateAndThrowIfNeeded(service, "uninstall");
      try
      {
        // Uninstalling uses a freshly built definition, so the Windows name follows the record id
        // rather than any definition stored on the record.
        WindowServiceHelper.UinstallStandAlone(new List<ServiceDefinition>()
        {
          this.GetDefinitionBy(service)
        });
        this.CriarLog(service, "Serviço " + service.Name + " [DESINSTALADO]");
      }
      catch (Exception ex)
      {
        string mensagem = "Não foi possível desinstalar o serviço [" + service.Name + "]";
        this.CriarLog(service, mensagem, ex);
        throw new Exception(mensagem, ex);
      }
    }

    public void Initiate(Service service)
    {
      try
      {
        // Here validation sits inside the try, so a failed "initiate" validation is also logged
        // and wrapped, and the message carries the inner error text.
        this._validator.ValidateAndThrowIfNeeded(service, "initiate");
        WindowServiceHelper.StartService(WindowServiceRepository.GetWindowServiceName(service.Id));
      }
      catch (Exception ex)
      {
        string mensagem = "Erro ao iniciar o serviço [" + service.Name + "]\n" + ex.Message;
        this.CriarLog(service, mensagem, ex);
        throw new Exception(mensagem, ex);
      }
    }

    public void Install(Service service, WindowLoginDto windowLogin)
    {
      this._validator.ValidateAndThrowIfNeeded(service, "install");
      try
      {
        // The command and the WMI logon step need the plain password, so the stored encrypted one
        // is decrypted into the in-memory record.
        service.Password = this.GetDecryptedDbPasswordBy(service.Id);
        service.Definition = this.GetDefinitionBy(service);
        string installationCommand = WindowServiceRepository.GetServiceInstallationCommand(service, windowLogin);
        ProcessStartInfo processStartInfo = new ProcessStartInfo("SC", installationCommand)
        {
          WindowStyle = ProcessWindowStyle.Hidden,
          UseShellExecute = true,
          // Elevation is a Windows shell verb; elsewhere the SC stand-in runs as it is.
          Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty
        };
        using Process process = Process.Start(processStartInfo);
        // SC can return before Windows reports the new service; the short pause and the wait for
        // Stopped make sure the service exists before its logon is changed.
        process.WaitForExit();
        Thread.Sleep(2000);
        WindowServiceHelper.GetWindowService(service.Definition.ServiceName).WaitForStatus(ServiceControllerStatus.Stopped);
        WindowServiceRepository.SetUserLoginInServiceIfNeed(service);
        this.CriarLog(service, "Serviço " + service.Name + " [INSTALADO]");
      }
      catch (Exception ex)
      {
        string mensagem = "Ocorreu um erro ao instalar o serviço [" + service.Name + "]";
        this.CriarLog(service, mensagem, ex);
        throw new Exception(mensagem, ex);
      }
    }

    /// <summary>
    /// Runs only when logon with credentials is enabled; it calls the WMI Change method on
    /// Win32_Service, where argument 6 is the account name and argument 7 its password, leaving all
    /// other settings unchanged as null.
    /// </summary>
    private static void SetUserLoginInServiceIfNeed(Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      string path = "Win32_Service.Name='INV_" + service.Id + "'";
      using (ManagementObject managementObject = new ManagementObject(new ManagementPath(path)))
      {
        object?[] parameters = new object?[11];
        // Plain names are made local accounts: "joe" becomes MACHINE\joe, while "DOM\joe" or
        // "joe@dom" pass through as they are.
        parameters[6] = service.Username.Contains("\\") || service.Username.Contains("@") ? service.Username : Environment.MachineName + "\\" + service.Username;
        parameters[7] = service.Password;
        uint retorno = (uint) managementObject.InvokeMethod("Change", parameters);
        // Return code 22 is reported as an invalid user; any other non-zero code is a generic
        // failure.
        if (retorno == 22U)
          throw new Exception("Usuário inválido");
        if (retorno != 0U)
          throw new Exception("Erro ao atualizar usuário");
      }
    }

    /// <summary>
    /// A new logger factory is built per message and disposed right after, writing at Debug level
    /// or above into the LiteDB log named by service.BancoDadosLog, so that name must be set before
    /// the first call.
    /// </summary>
    private void CriarLog(
      Service service,
      string mensagem,
      Exception? exception = null)
    {
      using ILoggerFactory loggerFactory = LoggerFactory.Create(c => c.AddDbLiteProvider(new EventoLogLiteDbRepository(service.BancoDadosLog, this._serviceLiteDbRepositorio), LogLevel.Debug));
      ILogger<WindowServiceRepository> logger = loggerFactory.CreateLogger<WindowServiceRepository>();
      if (exception != null)
        logger.LogError(exception, mensagem);
      else
        logger.LogInformation(mensagem);
    }

    /// <summary>
    /// Produces text like create NAME binPath="exe --id=X args" DisplayName="Name"  start=auto,
    /// where the options part comes from GetWindowServiceOptionsCommand.
    /// </summary>
    private static string GetServiceInstallationCommand(
      Service service,
      WindowLoginDto windowLogin)
    {
      string serviceOptionsCommand = WindowServiceRepository.GetWindowServiceOptionsCommand(service, windowLogin);
      string? serviceName = service.Definition?.ServiceName;
      string? exeServicePath = service.Definition?.ExeServicePath;
      string? definitionArguments = service.Definition?.Arguments;
      // Quotes become apostrophes and trailing backslashes are removed so the value cannot end or
      // escape the surrounding quotes.
      string? displayName = service.Definition?.ViewName?.Replace("\"", "'").TrimEnd('\\');
      string binPath = WindowServiceRepository.EscapeQuotedArgument($"{exeServicePath} {definitionArguments} {service.Arguments}");
      return $"create {serviceName} " + $"binPath=\"{binPath}\" " + $"DisplayName=\"{displayName}\" {serviceOptionsCommand} ";
    }

    /// <summary>
    /// Applies the Windows command-line quoting rules for text placed inside double quotes:
    /// backslashes before a quote are doubled and one more escapes the quote, so C:\a\"b becomes
    /// C:\a\\\"b.
    /// </summary>
    private static string EscapeQuotedArgument(string value)
    {
      StringBuilder sb = new StringBuilder();
      int backslashes = 0;
      foreach (char c in value)
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }
        // Backslashes not followed by a quote are copied unchanged, so C:\dir\file keeps its
        // single backslashes.
        sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        sb.Append(c);
      }
      // Trailing backslashes are doubled so the closing quote added by the caller stays a quote:
      // C:\dir\ becomes C:\dir\\.
      sb.Append('\\', backslashes * 2);
      return sb.ToString();
    }

    private static string GetWindowServiceOptionsCommand(
      Service service,
      WindowLoginDto windowLogin)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(WindowServiceRepository.GetInitializationCommandBy(service));
      stringBuilder.Append(service.EnableLogonWithCredentials ? WindowServiceRepository.GetUserWindowCredentialsCommandBy(service.Username, service.Password) : WindowServiceRepository.GetUserWindowCredentialsCommandBy(windowLogin.Usuario, windowLogin.Senha));
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Adds no text to the SC command in either case; the account is set through WMI in
    /// SetUserLoginInServiceIfNeed.
    /// </summary>
    private static string GetUserWindowCredentialsCommandBy(string username, string password) => string.Empty;

    /// <summary>
    /// Maps MANUAL to start=demand and AUTOMATIC to start=auto; any other value stops install or
    /// update with NotSupportedException.
    /// </summary>
    private static string GetInitializationCommandBy(Service service)
    {
      switch (service.InitializationTypeEnum)
      {
        case InitializationServiceTypeEnum.MANUAL:
          return " start=demand ";
        case InitializationServiceTypeEnum.AUTOMATIC:
          return " start=auto ";
        default:
          throw new NotSupportedException($"Tipo de inicialização [{service.InitializationTypeEnum}] não suportado!");
      }
    }

    private static string GetWindowServiceName(string id) => WindowServiceHelper.ServiceNamePrefix + "_" + id;

    /// <summary>
    /// The exe receives its own record id through the argument with the trailing space, so the
    /// running service can find its record; if the application service is not found, a null command
    /// is passed to the path lookup.
    /// </summary>
    private ServiceDefinition GetDefinitionBy(Service service)
    {
      AplicacaoServico aplicacaoServico = this._servicoDeAplicaoes.ObterServicoAplicacaoPorId(service.AppName, service.AppVersion, service.AppService);
      return new ServiceDefinition()
      {
        ServiceName = WindowServiceRepository.GetWindowServiceName(service.Id),
        ViewName = service.Name,
        ExeServicePath = this._servicoDeArquivo.ObterCaminhoServico(service, aplicacaoServico?.AppServiceCommand),
        Arguments = $"--{WebConfiguration.ServiceIdExeArgumentName}={service.Id} "
      };
    }

    /// <summary>
    /// Checks only local active TCP listeners by port number; the host is not compared, and a null
    /// port matches no listener, so it counts as free.
    /// </summary>
    private bool PortInUse(int? port)
    {
      bool inUse = false;
      foreach (IPEndPoint activeTcpListener in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
      {
        if (activeTcpListener.Port == port)
        {
          inUse = true;
          break;
        }
      }
      return inUse;
    }

    public void TestHostAvailability(TestServiceHostDto request)
    {
      if (this.PortInUse(request.Port))
        throw new Exception($"O host [{request.Host}] com a porta [{request.Port}] não está disponivel");
    }

    private static Service GetServiceWithStatusAndGroup(
      Service x)
    {
      x.Status = WindowServiceRepository.GetStatusBy(x);
      x.Group = string.IsNullOrEmpty(x.Group) ? Default_Group : x.Group;
      return x;
    }

    /// <summary>
    /// Opens a ServiceController only when the service is installed and disposes it after reading
    /// the status.
    /// </summary>
    private static int GetStatusBy(Service x)
    {
      if (!WindowServiceHelper.IsServiceInstalled(WindowServiceRepository.GetWindowServiceName(x.Id)))
        return NOT_INSTALLED;
      using ServiceController windowService = WindowServiceHelper.GetWindowService(WindowServiceRepository.GetWindowServiceName(x.Id));
      return (int) windowService.Status;
    }

    public void Update(
      Service service,
      WindowLoginDto windowLogin)
    {
      this._validator.ValidateAndThrowIfNeeded(service, ApplyTo.Put);
      // A running service listens on its own port, so its port is checked only when it is not
      // running or moves to another port.
      if (WindowServiceRepository.GetStatusBy(service) != (int) ServiceControllerStatus.Running || this.GetById(service.Id).Port != service.Port)
        this.TestHostAvailability(new TestServiceHostDto()
        {
          Host = service.Host,
          Port = service.Port
        });
      this.AuthenticateUserOnUpdate(service);
      // Must run after AuthenticateUserOnUpdate: it replaces the possibly decrypted password with
      // the encrypted form to store, and records the current Windows status used just below.
      this.SetDefaultValues(service);
      service.BancoDadosLog = this.GetLogName(service);
      // SC config is skipped for records with no Windows service; the credential reset and save
      // still happen.
      if (service.Status != NOT_INSTALLED)
        this.UpdateWindowServiceBy(service, windowLogin);
      this.ResetServiceCredentialsIfNecessary(service);
      this._serviceLiteDbRepositorio.Atualizar(service);
      // The saved record holds the encrypted password, so it is decrypted again for the WMI logon
      // change.
      if (WindowServiceHelper.IsServiceInstalled(WindowServiceRepository.GetWindowServiceName(service.Id)))
      {
        service.Password = this.GetDecryptedDbPasswordBy(service.Id);
        WindowServiceRepository.SetUserLoginInServiceIfNeed(service);
      }
      this.CriarLog(service, "Serviço " + service.Name + " [ALTERADO]");
    }

    /// <summary>
    /// Looks up the application version by name and version; when none matches, null is passed on
    /// to the file service that builds the log name.
    /// </summary>
    private string GetLogName(Service service)
    {
      using (LiteDatabase database = new InfraLiteDb().GetDatabase())
      {
        ILiteCollection<AplicacaoVersao> collection = database.GetCollection<AplicacaoVersao>();
        AplicacaoVersao aplicacaoVersao = collection.Find(s => s.AppName == service.AppName && s.AppVersion == service.AppVersion).FirstOrDefault();
        return this._servicoDeArquivo.ObterNomeDoLogDoServico(aplicacaoVersao, service);
      }
    }

    private void SetDefaultValues(Service service)
    {
      service.Password = this.GetEncryptedPasswordBy(service);
      service.Status = WindowServiceRepository.GetStatusBy(service);
    }

    private void ResetServiceCredentialsIfNecessary(
      Service service)
    {
      if (service.EnableLogonWithCredentials)
        return;
      service.Username = string.Empty;
      service.Password = string.Empty;
    }

    /// <summary>
    /// When the password is unchanged, the stored one is decrypted so the account can still be
    /// checked against Windows.
    /// </summary>
    private void AuthenticateUserOnUpdate(Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      if (!service.ChangePassword)
        service.Password = this.GetDecryptedDbPasswordBy(service.Id);
      WindowServiceHelper.AuthenticateUser(service.Username, service.Password);
    }

    private void UpdateWindowServiceBy(
      Service service,
      WindowLoginDto windowLogin)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append($" config {WindowServiceRepository.GetWindowServiceName(service.Id)} ").Append(WindowServiceRepository.GetWindowServiceOptionsCommand(service, windowLogin));
      ProcessStartInfo processStartInfo = new ProcessStartInfo("SC", stringBuilder.ToString())
      {
        WindowStyle = ProcessWindowStyle.Hidden,
        UseShellExecute = true,
        // Elevation is a Windows shell verb; elsewhere the SC stand-in runs as it is.
        Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty
      };
      using Process process = Process.Start(processStartInfo);
      process.WaitForExit();
    }

    /// <summary>
    /// The port is always checked on add, unlike on update. The id and creation time (local clock)
    /// are set here, so any id sent by the caller is replaced.
    /// </summary>
    public void Add(Service service)
    {
      this._validator.ValidateAndThrowIfNeeded(service, ApplyTo.Post);
      this.TestHostAvailability(new TestServiceHostDto()
      {
        Host = service.Host,
        Port = service.Port
      });
      this.AuthenticateUserOnAdd(service);
      service.BancoDadosLog = this.GetLogName(service);
      service.Id = Guid.NewGuid().ToString();
      service.CreationDate = DateTime.Now;
      this.ResetServiceCredentialsIfNecessary(service);
      this._serviceLiteDbRepositorio.Incluir(service);
      this.CriarLog(service, "Serviço " + service.Name + " [CRIADO]");
    }

    /// <summary>
    /// The password is checked in plain form and only then encrypted, so the record is saved with
    /// the encrypted value.
    /// </summary>
    private void AuthenticateUserOnAdd(Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      WindowServiceHelper.AuthenticateUser(service.Username, service.Password);
      service.Password = CryptoHelper.EncryptString(service.Password);
    }

    /// <summary>
    /// Every read through here fills in live status and the default group, so callers can compare
    /// Status with NOT_INSTALLED right away.
    /// </summary>
    private Service GetById(string id)
    {
      Service byId = this._serviceLiteDbRepositorio.ObterPorId(id);
      if (byId == null)
        throw new Exception(string.Format(NOT_FOUND_MESSAGE, id));
      return WindowServiceRepository.GetServiceWithStatusAndGroup(byId);
    }

    public void Delete(string id)
    {
      // Validation runs on a stub holding only the id, with the Delete rule set.
      this._validator.ValidateAndThrowIfNeeded(new Service()
      {
        Id = id
      }, ApplyTo.Delete);
      Service byId = this.GetById(id);
      if (byId.Status != NOT_INSTALLED)
        this.Uninstall(byId);
      // Log files are kept in a folder named after the service name, which is removed with its
      // contents.
      string logPathBy = LogConfiguration.GetLogPathBy(byId.Name);
      if (Directory.Exists(logPathBy))
        Directory.Delete(logPathBy, true);
      this._serviceLiteDbRepositorio.Remover(id);
      // Logged after removing the record, using the in-memory copy that still holds the log name.
      this.CriarLog(byId, "Serviço " + byId.Name + " [REMOVIDO]");
    }

    private Service GetOnlyServiceBy(string id)
    {
      return this.GetById(id);
    }

    /// <summary>
    /// A null or empty id yields null, which lets GetServiceConnectionBy fall back to
    /// configuration.
    /// </summary>
    private Service? GetServiceBy(string? id)
    {
      try
      {
        if (string.IsNullOrEmpty(id))
          return null;
        Service onlyServiceBy = this.GetOnlyServiceBy(id);
        onlyServiceBy.Connection = this._serviceConnectionStorage.GetBy(onlyServiceBy.ServiceConnectionId, true);
        return onlyServiceBy;
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message, ex);
      }
    }

    public ServiceConnection GetServiceConnectionBy(
      IConfiguration config)
    {
      return (this.GetServiceBy(WebConfiguration.GetCurrentServiceSessionId()) ?? this.GetServiceFromConfig(config)).Connection;
    }

    /// <summary>
    /// A new password is encrypted; otherwise the encrypted one already stored is reused.
    /// </summary>
    private string GetEncryptedPasswordBy(Service service)
    {
      Service byId = this.GetById(service.Id);
      return service.ChangePassword ? CryptoHelper.EncryptString(service.Password) : byId.Password;
    }

    private string GetDecryptedDbPasswordBy(string id)
    {
      Service byId = this.GetById(id);
      return CryptoHelper.DecryptString(byId.Password);
    }

    /// <summary>
    /// A limit that is null, zero or negative returns all matches, newest first.
    /// </summary>
    public List<EventoLog> GetLog(string id, FiltroEventoLog filtros)
    {
      Service byId = this.GetById(id);
      ILiteQueryable<EventoLog> withFilters = this.GetQueryLogWithFilters(filtros, byId);
      List<EventoLog> list = (filtros.Limite ?? 0) <= 0 ? withFilters.OrderByDescending(x => x.CreatedTime).ToList() : withFilters.OrderByDescending(x => x.CreatedTime).Limit(filtros.Limite.GetValueOrDefault()).ToList();
      // Only the last dotted part of the category is kept, so "A.B.WindowServiceRepository"
      // becomes "WindowServiceRepository".
      list.ForEach(l => l.Category = l.Category.Split('.').LastOrDefault() ?? "");
      return list;
    }

    private ILiteQueryable<EventoLog> GetQueryLogWithFilters(
      FiltroEventoLog filtros,
      Service service)
    {
      ILiteQueryable<EventoLog> queryable = new EventoLogLiteDbRepository(service.BancoDadosLog, this._serviceLiteDbRepositorio).ObterQuery();
      // The level must match exactly, while the message filter matches any substring.
      if (!string.IsNullOrEmpty(filtros.Nivel))
        queryable = queryable.Where(x => x.LogLevel == filtros.Nivel);
      if (!string.IsNullOrEmpty(filtros.Mensagem))
        queryable = queryable.Where(x => x.Message.Contains(filtros.Mensagem));
      // Dates compare on the calendar day: from the start of the first day to the last moment (LastHour) of the
      // final day. Both bounds are worked out here, so the LiteDB query compares stored times with plain values.
      DateTime inicio = filtros.DataInicio.GetValueOrDefault().Date;
      DateTime fim = filtros.DataFinal.GetValueOrDefault().LastHour();
      if (filtros.DataInicio.HasValue && filtros.DataFinal.HasValue)
        queryable = queryable.Where(x => x.CreatedTime >= inicio && x.CreatedTime <= fim);
      else if (filtros.DataInicio.HasValue)
        queryable = queryable.Where(x => x.CreatedTime >= inicio);
      else if (filtros.DataFinal.HasValue)
        queryable = queryable.Where(x => x.CreatedTime <= fim);
      return queryable;
    }

    /// <summary>
    /// Returns early when name and version are unchanged. Otherwise an installed service is stopped
    /// if needed, uninstalled, saved and installed again, and restarted only if it was running
    /// before.
    /// </summary>
    public void UpdateVersion(
      string id,
      AplicacaoVersao aplicacaoVersao,
      WindowLoginDto windowLoginDto)
    {
      Service byId = this.GetById(id);
      if (byId.AppName == aplicacaoVersao.AppName && byId.AppVersion == aplicacaoVersao.AppVersion)
        return;
      int statusBy = WindowServiceRepository.GetStatusBy(byId);
      // The old version text is swapped inside the name fields: AppService "app-1.0" with version
      // "1.0" becomes "app-2.0" for version "2.0".
      byId.AppService = byId.AppService?.Replace(byId.AppVersion ?? "", aplicacaoVersao.AppVersion);
      byId.Name = byId.Name?.Replace(byId.AppVersion ?? "", aplicacaoVersao.AppVersion);
      byId.AppVersion = aplicacaoVersao.AppVersion;
      if (statusBy == NOT_INSTALLED)
      {
        this.Update(byId, windowLoginDto);
      }
      else
      {
        if (statusBy != (int) ServiceControllerStatus.Stopped)
        {
          this.Stop(byId);
          byId.Status = (int) ServiceControllerStatus.Stopped;
        }
        this.Uninstall(byId);
        this.Update(byId, windowLoginDto);
        this.Install(byId, windowLoginDto);
        if (statusBy != (int) ServiceControllerStatus.Running)
          return;
        // Reloads the stored record so Initiate validates it with its current status after the
        // reinstall.
        byId = this.GetById(byId.Id);
        this.Initiate(byId);
      }
    }

    public void ValidarStatusAtualizacao(string serviceId)
    {
      Service byId = this.GetById(serviceId);
      this._validator.ValidateAndThrowIfNeeded(byId, "updateVersion");
    }

    /// <summary>
    /// Each entry becomes one line of time, category, level and message; the separator is ";" when
    /// the type mentions csv and two spaces otherwise, and the text is encoded as ISO-8859-1.
    /// </summary>
    public byte[] ExportLog(Service service, string type, FiltroEventoLog filtros)
    {
      List<EventoLog> log = this.GetLog(service.Id, filtros);
      if (log == null || !log.Any())
        throw new Exception("Nenhum log encontrado para o serviço [" + service.Name + "]");
      string separator = type.Contains("csv") ? ";" : "  ";
      StringBuilder sb = new StringBuilder();
      log.ForEach(log => sb.AppendLine(log.CreatedTime.ToString() + separator + log.Category + separator + log.LogLevel + separator + log.Message));
      return Encoding.GetEncoding("ISO-8859-1").GetBytes(sb.ToString());
    }

    public void UpdateLogonUser(
      string id,
      Aplicacaologon aplicacaoLogon,
      WindowLoginDto windowLoginDto)
    {
      Service byId = this.GetById(id);
      byId.Password = this.GetDecryptedDbPasswordBy(id);
      // The stored password is decrypted first so it can be compared with the plain incoming one;
      // nothing changes when both username and password match.
      if (byId.Username == aplicacaoLogon.Username && byId.Password == aplicacaoLogon.Password)
        return;
      byId.Username = aplicacaoLogon.Username;
      // The new password is kept in plain form here; Update encrypts it when ChangePassword is
      // set.
      byId.Password = aplicacaoLogon.Password;
      byId.ChangePassword = aplicacaoLogon.ChangePassword;
      byId.EnableLogonWithCredentials = aplicacaoLogon.EnableLogonWithCredentials;
      this.Update(byId, windowLoginDto);
    }

    public void UpdateGroupServices(string id, string group, WindowLoginDto windowLoginDto)
    {
      Service byId = this.GetById(id);
      // GetById has already replaced an empty group with "Geral", so asking for "Geral" on such a
      // record changes nothing.
      if (byId.Group == group)
        return;
      byId.Group = group;
      this.Update(byId, windowLoginDto);
    }
  }
}
