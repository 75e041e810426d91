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
  public class WindowServiceRepository
  {
    private readonly WindowServiceConnectionRepository _serviceConnectionStorage;
    private readonly IValidator<SyteVel.Client.ServicesConnection.Service> _validator;
    private readonly ServicoDeAplicaoes _servicoDeAplicaoes;
    private readonly IServicoDeArquivo _servicoDeArquivo;
    private readonly RepositorioLiteDb<SyteVel.Client.ServicesConnection.Service> _serviceLiteDbRepositorio;
    public const int NOT_INSTALLED = 0;
    public const string Default_Group = "Geral";
    private const string NOT_FOUND_MESSAGE = "Não existe o serviço [{0}] cadastrado.";

    public WindowServiceRepository(
      WindowServiceConnectionRepository serviceConnectionStorage,
      IValidator<SyteVel.Client.ServicesConnection.Service> validator,
      ServicoDeAplicaoes servicoDeAplicaoes,
      IServicoDeArquivo servicoDeArquivo,
      RepositorioLiteDb<SyteVel.Client.ServicesConnection.Service> serviceLiteDbRepositorio)
    {
      this._serviceConnectionStorage = serviceConnectionStorage;
      this._validator = validator;
      this._servicoDeAplicaoes = servicoDeAplicaoes;
      this._servicoDeArquivo = servicoDeArquivo;
      this._serviceLiteDbRepositorio = serviceLiteDbRepositorio;
    }

    public SyteVel.Client.ServicesConnection.Service GetBy(string id)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      return byId;
    }

    private SyteVel.Client.ServicesConnection.Service GetServiceFromConfig(
      IConfiguration config)
    {
      return new SyteVel.Client.ServicesConnection.Service()
      {
        Connection = new SyteVel.Client.ServicesConnection.ServiceConnection()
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

    public void AuthenticateUser(SyteVel.Client.ServicesConnection.Service service)
    {
      if (service.IsNewRecord())
        this.AuthenticateUserOnAdd(service);
      else
        this.AuthenticateUserOnUpdate(service);
    }

    public List<SyteVel.Client.ServicesConnection.Service> GetAll(ServiceFilters filters)
    {
      using (LiteDatabase database = new InfraLiteDb().GetDatabase())
      {
        ILiteCollection<SyteVel.Client.ServicesConnection.Service> collection = database.GetCollection<SyteVel.Client.ServicesConnection.Service>();
        ILiteQueryable<SyteVel.Client.ServicesConnection.Service> source = collection.Query();
        if (!string.IsNullOrEmpty(filters.Nome?.Trim()))
          source = source.WithName(filters.Nome);
        IEnumerable<SyteVel.Client.ServicesConnection.Service> list = source.WithPagination<SyteVel.Client.ServicesConnection.Service>(filters).ToList().Select<SyteVel.Client.ServicesConnection.Service, SyteVel.Client.ServicesConnection.Service>((Func<SyteVel.Client.ServicesConnection.Service, SyteVel.Client.ServicesConnection.Service>) (x => WindowServiceRepository.GetServiceWithStatusAndGroup(x)));
        return list.ToList<SyteVel.Client.ServicesConnection.Service>();
      }
    }

    public void Stop(SyteVel.Client.ServicesConnection.Service service)
    {
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, "stop");
      try
      {
        WindowServiceHelper.StopService(WindowServiceRepository.GetWindowServiceName(service.Id));
      }
      catch (Exception ex)
      {
        string str = "Não foi possível parar o serviço [" + service.Name + "]";
        this.CriarLog(service, str, ex);
        throw new Exception(str, ex);
      }
    }

    public void Uninstall(SyteVel.Client.ServicesConnection.Service service)
    {
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, "uninstall");
      try
      {
        WindowServiceHelper.UinstallStandAlone(new List<SyteVel.Client.ServicesConnection.ServiceDefinition>()
        {
          this.GetDefinitionBy(service)
        });
        this.CriarLog(service, "Serviço " + service.Name + " [DESINSTALADO]");
      }
      catch (Exception ex)
      {
        string str = "Não foi possível desinstalar o serviço [" + service.Name + "]";
        this.CriarLog(service, str, ex);
        throw new Exception(str, ex);
      }
    }

    public void Initiate(SyteVel.Client.ServicesConnection.Service service)
    {
      try
      {
        this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, "initiate");
        WindowServiceHelper.StartService(WindowServiceRepository.GetWindowServiceName(service.Id));
      }
      catch (Exception ex)
      {
        string str = "Erro ao iniciar o serviço [" + service.Name + "]\n" + ex.Message;
        this.CriarLog(service, str, ex);
        throw new Exception(str, ex);
      }
    }

    public void Install(SyteVel.Client.ServicesConnection.Service service, WindowLoginDto windowLogin)
    {
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, "install");
      try
      {
        // The stored password is encrypted; it is decrypted here so the logon step after creation
        // can pass it to Windows.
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
        // sc is launched elevated through the shell, so its exit code is not checked; failures
        // surface only when the service lookup below fails.
        process.WaitForExit();
        // A fixed pause gives the service control manager time to register the new service before
        // it is opened.
        Thread.Sleep(2000);
        // A newly created service starts out Stopped, so this waits until it is visible before
        // changing its logon account.
        WindowServiceHelper.GetWindowService(service.Definition.ServiceName).WaitForStatus(ServiceControllerStatus.Stopped);
        WindowServiceRepository.SetUserLoginInServiceIfNeed(service);
        this.CriarLog(service, "Serviço " + service.Name + " [INSTALADO]");
      }
      catch (Exception ex)
      {
        string str = "Ocorreu um erro ao instalar o serviço [" + service.Name + "]";
        this.CriarLog(service, str, ex);
        throw new Exception(str, ex);
      }
    }

    private static void SetUserLoginInServiceIfNeed(SyteVel.Client.ServicesConnection.Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      // The WMI path hard-codes the "INV_" prefix, so it only matches GetWindowServiceName while
      // ServiceNamePrefix stays "INV".
      string path = "Win32_Service.Name='INV_" + service.Id + "'";
      using (ManagementObject managementObject = new ManagementObject(new ManagementPath(path)))
      {
        // Win32_Service.Change takes 11 positional arguments; only index 6 (start name) and 7
        // (password) are set, and null leaves the others unchanged.
        object?[] parameters = new object?[11];
        // An account without a domain or UPN form is qualified with the local machine name, e.g.
        // "svc" becomes "HOST\svc".
        parameters[6] = service.Username.Contains("\\") || service.Username.Contains("@") ? service.Username : Environment.MachineName + "\\" + service.Username;
        parameters[7] = service.Password;
        // Change returns 0 on success; 22 is reported as an invalid account, any other nonzero
        // value as a general failure.
        uint num = (uint) managementObject.InvokeMethod("Change", parameters);
        if (num == 22U)
          throw new Exception("Usuário inválido");
        if (num != 0U)
          throw new Exception("Erro ao atualizar usuário");
      }
    }

    private void CriarLog(
      SyteVel.Client.ServicesConnection.Service service,
      string mensagem,
      Exception? exception = null)
    {
      // A new logger factory is built per call so each entry goes to the log database of this
      // particular service.
      using ILoggerFactory loggerFactory = LoggerFactory.Create((Action<ILoggingBuilder>) (c => c.AddDbLiteProvider<EventoLogLiteDbRepository>(new EventoLogLiteDbRepository(service.BancoDadosLog, this._serviceLiteDbRepositorio), LogLevel.Debug)));
      ILogger<WindowServiceRepository> logger = LoggerFactoryExtensions.CreateLogger<WindowServiceRepository>(loggerFactory);
      if (exception != null)
        LoggerExtensions.LogError((ILogger) logger, exception, mensagem, Array.Empty<object>());
      else
        LoggerExtensions.LogInformation((ILogger) logger, mensagem, Array.Empty<object>());
    }

    private static string GetServiceInstallationCommand(
      SyteVel.Client.ServicesConnection.Service service,
      WindowLoginDto windowLogin)
    {
      string serviceOptionsCommand = WindowServiceRepository.GetWindowServiceOptionsCommand(service, windowLogin);
      ServiceDefinition? definition1 = service.Definition;
      string str1 = definition1 != null ? definition1.ServiceName : (string) null;
      ServiceDefinition? definition2 = service.Definition;
      string str2 = definition2 != null ? definition2.ExeServicePath : (string) null;
      ServiceDefinition? definition3 = service.Definition;
      string str3 = definition3 != null ? definition3.Arguments : (string) null;
      string str4 = service.Arguments;
      ServiceDefinition? definition4 = service.Definition;
      // Double quotes in the display name become single quotes and trailing backslashes are
      // removed, since either would end the quoted DisplayName early.
      string str5 = definition4 != null ? definition4.ViewName?.Replace("\"", "'").TrimEnd('\\') : (string) null;
      // Path, definition arguments and service arguments are joined with single spaces before
      // escaping, so an empty part leaves an extra space in binPath.
      string binPath = WindowServiceRepository.EscapeQuotedArgument($"{str2} {str3} {str4}");
      // Produces "create <name> binPath=\"...\" DisplayName=\"...\" <options>" for sc.exe; sc
      // expects no space before each "=" and one after it.
      return $"create {str1} " + $"binPath=\"{binPath}\" " + $"DisplayName=\"{str5}\" {serviceOptionsCommand} ";
    }

    /// <summary>
    /// Escapes a value for use inside a double-quoted command-line argument; a backslash run only
    /// matters when it precedes a quote or the end of the string.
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
        // A quote is preceded by twice the pending backslashes plus one, so "a\"b" keeps its
        // backslash literal and escapes the quote; other characters keep the run as is.
        sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        sb.Append(c);
      }
      // Trailing backslashes are doubled so they cannot escape the closing quote added around
      // binPath, e.g. "C:\dir\" ends as "C:\dir\\".
      sb.Append('\\', backslashes * 2);
      return sb.ToString();
    }

    private static string GetWindowServiceOptionsCommand(
      SyteVel.Client.ServicesConnection.Service service,
      WindowLoginDto windowLogin)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(WindowServiceRepository.GetInitializationCommandBy(service));
      stringBuilder.Append(service.EnableLogonWithCredentials ? WindowServiceRepository.GetUserWindowCredentialsCommandBy(service.Username, service.Password) : WindowServiceRepository.GetUserWindowCredentialsCommandBy(windowLogin.Usuario, windowLogin.Senha));
      return stringBuilder.ToString();
    }

    private static string GetUserWindowCredentialsCommandBy(string username, string password) => string.Empty;

    private static string GetInitializationCommandBy(SyteVel.Client.ServicesConnection.Service service)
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

    private ServiceDefinition GetDefinitionBy(SyteVel.Client.ServicesConnection.Service service)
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

    private bool PortInUse(int? port)
    {
      bool flag = false;
      foreach (IPEndPoint activeTcpListener in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
      {
        int port1 = activeTcpListener.Port;
        int? nullable = port;
        int valueOrDefault = nullable.GetValueOrDefault();
        // A null port never matches, so a request without a port is always treated as available.
        if (port1 == valueOrDefault & nullable.HasValue)
        {
          flag = true;
          break;
        }
      }
      return flag;
    }

    /// <summary>
    /// Only the local port is checked against active TCP listeners; the host value appears solely
    /// in the error message.
    /// </summary>
    public void TestHostAvailability(TestServiceHostDto request)
    {
      if (this.PortInUse(request.Port))
        throw new Exception($"O host [{request.Host}] com a porta [{request.Port}] não está disponivel");
    }

    private static SyteVel.Client.ServicesConnection.Service GetServiceWithStatusAndGroup(
      SyteVel.Client.ServicesConnection.Service x)
    {
      x.Status = WindowServiceRepository.GetStatusBy(x);
      x.Group = string.IsNullOrEmpty(x.Group) ? "Geral" : x.Group;
      return x;
    }

    private static int GetStatusBy(SyteVel.Client.ServicesConnection.Service x)
    {
      // An uninstalled service reports 0 (NOT_INSTALLED); otherwise the status is the
      // ServiceControllerStatus value, e.g. 1 Stopped, 4 Running.
      if (!WindowServiceHelper.IsServiceInstalled(WindowServiceRepository.GetWindowServiceName(x.Id)))
        return 0;
      using ServiceController windowService = WindowServiceHelper.GetWindowService(WindowServiceRepository.GetWindowServiceName(x.Id));
      return (int) windowService.Status;
    }

    public void Update(
      SyteVel.Client.ServicesConnection.Service service,
      WindowLoginDto windowLogin)
    {
      // Update order matters: the stored password is read and encrypted before saving, then
      // decrypted again for the WMI logon change once the record is written.
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, ApplyTo.Put);
      // A running service listens on its own port, so its port is checked only when it is not
      // running or moves to another port.
      if (WindowServiceRepository.GetStatusBy(service) != 4 || this.GetById(service.Id).Port != service.Port)
        this.TestHostAvailability(new TestServiceHostDto()
        {
          Host = service.Host,
          Port = service.Port
        });
      this.AuthenticateUserOnUpdate(service);
      this.SetDefaultValues(service);
      service.BancoDadosLog = this.GetLogName(service);
      // Status comes from SetDefaultValues, so sc config only runs when the Windows service
      // exists.
      if (service.Status != 0)
        this.UpdateWindowServiceBy(service, windowLogin);
      // Without logon credentials the account fields are cleared before saving so no stale
      // password remains in the record.
      this.ResetServiceCredentialsIfNecessary(service);
      this._serviceLiteDbRepositorio.Atualizar(service);
      // The logon is reapplied only for an installed service, using the password just saved.
      if (WindowServiceHelper.IsServiceInstalled(WindowServiceRepository.GetWindowServiceName(service.Id)))
      {
        service.Password = this.GetDecryptedDbPasswordBy(service.Id);
        WindowServiceRepository.SetUserLoginInServiceIfNeed(service);
      }
      this.CriarLog(service, "Serviço " + service.Name + " [ALTERADO]");
    }

    private string GetLogName(SyteVel.Client.ServicesConnection.Service service)
    {
      using (LiteDatabase database = new InfraLiteDb().GetDatabase())
      {
        ILiteCollection<AplicacaoVersao> collection = database.GetCollection<AplicacaoVersao>();
        AplicacaoVersao aplicacaoVersao = collection.Find((Expression<Func<AplicacaoVersao, bool>>) (s => s.AppName == service.AppName && s.AppVersion == service.AppVersion)).FirstOrDefault<AplicacaoVersao>();
        string nomeDoLogDoServico = this._servicoDeArquivo.ObterNomeDoLogDoServico(aplicacaoVersao, service);
        return nomeDoLogDoServico;
      }
    }

    private void SetDefaultValues(SyteVel.Client.ServicesConnection.Service service)
    {
      service.Password = this.GetEncryptedPasswordBy(service);
      service.Status = WindowServiceRepository.GetStatusBy(service);
    }

    private void ResetServiceCredentialsIfNecessary(
      SyteVel.Client.ServicesConnection.Service service)
    {
      if (service.EnableLogonWithCredentials)
        return;
      service.Username = string.Empty;
      service.Password = string.Empty;
    }

    private void AuthenticateUserOnUpdate(SyteVel.Client.ServicesConnection.Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      if (!service.ChangePassword)
        service.Password = this.GetDecryptedDbPasswordBy(service.Id);
      WindowServiceHelper.AuthenticateUser(service.Username, service.Password);
    }

    private void UpdateWindowServiceBy(
      SyteVel.Client.ServicesConnection.Service service,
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

    public void Add(SyteVel.Client.ServicesConnection.Service service)
    {
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(service, ApplyTo.Post);
      this.TestHostAvailability(new TestServiceHostDto()
      {
        Host = service.Host,
        Port = service.Port
      });
      this.AuthenticateUserOnAdd(service);
      service.BancoDadosLog = this.GetLogName(service);
      // The id is assigned after validation and the log name lookup, so neither can rely on it.
      service.Id = Guid.NewGuid().ToString();
      service.CreationDate = new DateTime?(DateTime.Now);
      this.ResetServiceCredentialsIfNecessary(service);
      this._serviceLiteDbRepositorio.Incluir(service);
      this.CriarLog(service, "Serviço " + service.Name + " [CRIADO]");
    }

    private void AuthenticateUserOnAdd(SyteVel.Client.ServicesConnection.Service service)
    {
      if (!service.EnableLogonWithCredentials)
        return;
      WindowServiceHelper.AuthenticateUser(service.Username, service.Password);
      // The password is checked in plain text first and stored only encrypted.
      service.Password = CryptoHelper.EncryptString(service.Password);
    }

    private SyteVel.Client.ServicesConnection.Service GetById(string id)
    {
      SyteVel.Client.ServicesConnection.Service byId = this._serviceLiteDbRepositorio.ObterPorId(id);
      if ((object) byId == null)
        throw new Exception(string.Format("Não existe o serviço [{0}] cadastrado.", (object) id));
      return WindowServiceRepository.GetServiceWithStatusAndGroup(byId);
    }

    public void Delete(string id)
    {
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(new SyteVel.Client.ServicesConnection.Service()
      {
        Id = id
      }, ApplyTo.Delete);
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      // An installed service is uninstalled before its record and log folder are removed; a failed
      // uninstall throws and leaves the record in place.
      if (byId.Status != 0)
        this.Uninstall(byId);
      string logPathBy = LogConfiguration.GetLogPathBy(byId.Name);
      if (Directory.Exists(logPathBy))
        Directory.Delete(logPathBy, true);
      this._serviceLiteDbRepositorio.Remover(id);
      this.CriarLog(byId, "Serviço " + byId.Name + " [REMOVIDO]");
    }

    private SyteVel.Client.ServicesConnection.Service GetOnlyServiceBy(string id)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      return byId;
    }

    private SyteVel.Client.ServicesConnection.Service? GetServiceBy(string? id)
    {
      try
      {
        if (string.IsNullOrEmpty(id))
          return null;
        SyteVel.Client.ServicesConnection.Service onlyServiceBy = this.GetOnlyServiceBy(id);
        onlyServiceBy.Connection = this._serviceConnectionStorage.GetBy(onlyServiceBy.ServiceConnectionId, true);
        return onlyServiceBy;
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message, ex);
      }
    }

    public SyteVel.Client.ServicesConnection.ServiceConnection GetServiceConnectionBy(
      IConfiguration config)
    {
      // Without a current session service id, the connection settings fall back to the
      // configuration keys.
      return (this.GetServiceBy(WebConfiguration.GetCurrentServiceSessionId()) ?? this.GetServiceFromConfig(config)).Connection;
    }

    private string GetEncryptedPasswordBy(SyteVel.Client.ServicesConnection.Service service)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(service.Id);
      return service.ChangePassword ? CryptoHelper.EncryptString(service.Password) : byId.Password;
    }

    private string GetDecryptedDbPasswordBy(string id)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      return CryptoHelper.DecryptString(byId.Password);
    }

    public List<EventoLog> GetLog(string id, FiltroEventoLog filtros)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      ILiteQueryable<EventoLog> withFilters = this.GetQueryLogWithFilters(filtros, byId);
      // A missing or non-positive Limite returns every entry, newest first; otherwise only that
      // many of the newest.
      List<EventoLog> list = (filtros.Limite ?? 0) <= 0 ? ((ILiteQueryableResult<EventoLog>) withFilters.OrderByDescending<DateTime>((Expression<Func<EventoLog, DateTime>>) (x => x.CreatedTime))).ToList() : ((ILiteQueryableResult<EventoLog>) withFilters.OrderByDescending<DateTime>((Expression<Func<EventoLog, DateTime>>) (x => x.CreatedTime))).Limit(filtros.Limite.GetValueOrDefault()).ToList();
      // Only the last dotted segment of the category is kept, e.g. "A.B.WindowServiceRepository"
      // becomes "WindowServiceRepository".
      list.ForEach((Action<EventoLog>) (l => l.Category = l.Category.Split('.').LastOrDefault<string>() ?? ""));
      return list;
    }

    private ILiteQueryable<EventoLog> GetQueryLogWithFilters(
      FiltroEventoLog filtros,
      SyteVel.Client.ServicesConnection.Service service)
    {
      ILiteQueryable<EventoLog> queryable = new EventoLogLiteDbRepository(service.BancoDadosLog, this._serviceLiteDbRepositorio).ObterQuery();
      if (!string.IsNullOrEmpty(filtros.Nivel))
        queryable = queryable.Where((Expression<Func<EventoLog, bool>>) (x => x.LogLevel == filtros.Nivel));
      if (!string.IsNullOrEmpty(filtros.Mensagem))
        queryable = queryable.Where((Expression<Func<EventoLog, bool>>) (x => x.Message.Contains(filtros.Mensagem)));
      // Dates compare on the calendar day: from the start of the first day to the last moment (LastHour) of the
      // final day. Both bounds are worked out here, so the LiteDB query compares stored times with plain values.
      DateTime inicio = filtros.DataInicio.GetValueOrDefault().Date;
      DateTime fim = filtros.DataFinal.GetValueOrDefault().LastHour();
      if (filtros.DataInicio.HasValue && filtros.DataFinal.HasValue)
        queryable = queryable.Where((Expression<Func<EventoLog, bool>>) (x => x.CreatedTime >= inicio && x.CreatedTime <= fim));
      else if (filtros.DataInicio.HasValue)
        queryable = queryable.Where((Expression<Func<EventoLog, bool>>) (x => x.CreatedTime >= inicio));
      else if (filtros.DataFinal.HasValue)
        queryable = queryable.Where((Expression<Func<EventoLog, bool>>) (x => x.CreatedTime <= fim));
      return queryable;
    }

    public void UpdateVersion(
      string id,
      AplicacaoVersao aplicacaoVersao,
      WindowLoginDto windowLoginDto)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      // Nothing happens when the service already points at the requested application version.
      if (byId.AppName == aplicacaoVersao.AppName && byId.AppVersion == aplicacaoVersao.AppVersion)
        return;
      int statusBy = WindowServiceRepository.GetStatusBy(byId);
      // The old version text is replaced inside AppService and Name so both follow the new
      // version.
      byId.AppService = byId.AppService?.Replace(byId.AppVersion ?? "", aplicacaoVersao.AppVersion);
      byId.Name = byId.Name?.Replace(byId.AppVersion ?? "", aplicacaoVersao.AppVersion);
      byId.AppVersion = aplicacaoVersao.AppVersion;
      // Status 0 means not installed, so only the record changes; otherwise the service is stopped
      // if needed, reinstalled, and restarted only if it was running (4).
      if (statusBy == 0)
      {
        this.Update(byId, windowLoginDto);
      }
      else
      {
        if (statusBy != 1)
        {
          this.Stop(byId);
          // Status is forced to Stopped so the Update call below reconfigures the installed
          // service.
          byId.Status = 1;
        }
        this.Uninstall(byId);
        this.Update(byId, windowLoginDto);
        this.Install(byId, windowLoginDto);
        if (statusBy != 4)
          return;
        // The record is reloaded so Initiate sees the saved values and the current status.
        byId = this.GetById(byId.Id);
        this.Initiate(byId);
      }
    }

    public void ValidarStatusAtualizacao(string serviceId)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(serviceId);
      this._validator.ValidateAndThrowIfNeeded<SyteVel.Client.ServicesConnection.Service>(byId, "updateVersion");
    }

    public byte[] ExportLog(SyteVel.Client.ServicesConnection.Service service, string type, FiltroEventoLog filtros)
    {
      List<EventoLog> log = this.GetLog(service.Id, filtros);
      if (log == null || !log.Any<EventoLog>())
      {
        string str = "Nenhum log encontrado para o serviço [" + service.Name + "]";
        throw new Exception(str);
      }
      // A type containing "csv" gives semicolon-separated fields; any other gives two spaces.
      string separator = type.Contains("csv") ? ";" : "  ";
      StringBuilder sb = new StringBuilder();
      log.ForEach((Action<EventoLog>) (log => sb.AppendLine(log.CreatedTime.ToString() + separator + log.Category + separator + log.LogLevel + separator + log.Message)));
      // Output is Latin-1, so characters outside that range are written as "?".
      return Encoding.GetEncoding("ISO-8859-1").GetBytes(sb.ToString());
    }

    public void UpdateLogonUser(
      string id,
      Aplicacaologon aplicacaoLogon,
      WindowLoginDto windowLoginDto)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      byId.Password = this.GetDecryptedDbPasswordBy(id);
      // The comparison uses the decrypted stored password; unchanged credentials skip the update.
      if (byId.Username == aplicacaoLogon.Username && byId.Password == aplicacaoLogon.Password)
        return;
      byId.Username = aplicacaoLogon.Username;
      byId.Password = aplicacaoLogon.Password;
      byId.ChangePassword = aplicacaoLogon.ChangePassword;
      byId.EnableLogonWithCredentials = aplicacaoLogon.EnableLogonWithCredentials;
      this.Update(byId, windowLoginDto);
    }

    public void UpdateGroupServices(string id, string group, WindowLoginDto windowLoginDto)
    {
      SyteVel.Client.ServicesConnection.Service byId = this.GetById(id);
      if (byId.Group == group)
        return;
      byId.Group = group;
      this.Update(byId, windowLoginDto);
    }
  }
}
