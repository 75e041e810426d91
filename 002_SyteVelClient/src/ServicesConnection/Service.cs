/*
 * Describes a managed service as stored in the LiteDB Service collection and in JSON. The
 * constructor creates Connection and Definition, but both serializers exclude them;
 * ServiceLiteDbRepositorio.ObterPorId fills Connection from the ServiceConnection collection
 * through ServiceConnectionId. BancoDadosLog links a service to its log database, and Counter
 * numbers the dated extra log files that EventoLogLiteDbRepository creates when a write fails.
 */
using SyteVel.Client.InfrasLiteDb;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SyteVel.Client.ServicesConnection
{
    /// <summary>
    /// Enum Tipo de Inicialização de Serviço 
    /// </summary>
    public enum InitializationServiceTypeEnum
    {
        MANUAL = 0, AUTOMATIC = 1
    }

    public class Service
    {
        [BsonId]
        public string Id { get; set; } = null;
        public string Name { get; set; } = null;
        public string AppName { get; set; } = null;
        public string AppVersion { get; set; } = null;
        public string AppService { get; set; } = null;
        public string Schema { get; set; } = null;
        public string Host { get; set; }= null;
        private int? port = null;
        private DateTime? creationDate = null;
        public string ServiceConnectionId { get; set;} = null;
        /// <summary>
        /// Usuario Logon Api
        /// </summary>
        public string Username { get; set; } = null;
        /// <summary>
        /// Senha Logon Api
        /// </summary>
        public string Password { get; set; } = null;
        public bool UseSsl { get; set; } = false;
        public string Certificado { get; set; } = null;

        public string CertificadoFileName { get; set; } = null;

        public string CertificadoPassword { get; set; } = null;


        public string Arguments { get; set; } = null;
        public List<ServiceParametro> Parametros { get; set; } = new List<ServiceParametro>(); 

        public string BancoDadosLog { get; set; } = null;

        [JsonIgnore]
        [BsonIgnore]
        public ServiceConnection Connection { get; set; } = null;
        [JsonIgnore]
        [BsonIgnore]
        public ServiceDefinition Definition { get; set; } = null;

        public bool UseServiceLayer { get; set; } = false;

        public Service()
        {
            Connection = new ServiceConnection();
            Definition = new ServiceDefinition();
        }

        public int? Port
        {
            get => port;
            set => port = value;
        }

        public DateTime? CreationDate
        {
            get => creationDate;
            set => creationDate = value;
        }

        public int InitializationType { get; set; }

        public bool EnableLogonWithCredentials { get; set; }

        /// <summary>
        /// Only the int InitializationType is persisted; this view casts it, so a stored 5 yields
        /// an enum value that is neither MANUAL nor AUTOMATIC.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public InitializationServiceTypeEnum InitializationTypeEnum
        {
            get
            {
                return (InitializationServiceTypeEnum)InitializationType;
            }
            set { InitializationType = (int)value;  }

        }

        /// <summary>
        /// Status and ChangePassword are kept out of LiteDB but still appear in JSON.
        /// </summary>
        [BsonIgnore]
        public int Status { get; set; }

        [BsonIgnore]
        public bool ChangePassword { get; set; }

        /// <summary>
        /// An Id that is null, empty or only spaces counts as new.
        /// </summary>
        public bool IsNewRecord()
        {
            return string.IsNullOrEmpty(Id?.Trim());
        }

        public bool WebApp { get; set; }

        public string FullHostUrl()
        {
            return $"{Schema}://{Host}:{Port}";
        }

        public string Group {  get; set; }
        /// <summary>
        /// EventoLogLiteDbRepository raises this on its third insert attempt and then saves the
        /// service back with Atualizar.
        /// </summary>
        public int Counter { get; set; }



    }

}
