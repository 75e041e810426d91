/*
 * Checks the program's rules without starting the web host: the FluentValidation rule sets of the
 * connection and service validators, the connection string built for each database provider, the
 * HTTP status given to each exception type, the event-log repository and the conversion
 * extensions. Erros runs one named rule set and returns the property names of the failures, so the
 * validator tests compare names rather than messages.
 */
using System.Net;
using FluentValidation;
using SyteVel.Client.LiteDbLoggers;
using SyteVel.Client.ServicesConnection;
using SyteVel.Services.Domain;
using SyteVel.Services.Domain.Validations;
using SyteVel.Services.Excessoes;
using SyteVel.Services.Extentions;
using SyteVel.Services.Extensoes;
using SyteVel.Services.ProblemDetails;
using Xunit;

namespace SyteVel.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Only the given rule set runs. For an empty ServiceConnection under Post, the list holds
        /// Name, DBName and the other required fields.
        /// </summary>
        private static List<string> Erros<T>(AbstractValidator<T> validador, T item, string ruleSet) =>
            validador.Validate(item, o => o.IncludeRuleSets(ruleSet)).Errors.Select(e => e.PropertyName).ToList();

        [Fact]
        public void ServiceConnectionValidator_refuses_empty_fields_a_filled_id_on_insert_and_no_id_on_update()
        {
            var validador = new ServiceConnectionValidator();
            var erros = Erros(validador, new ServiceConnection(), "Post");
            Assert.All(new[] { "Name", "DBName", "DBUser", "DBPassword", "ServerName", "SAPHost", "SAPUserName", "SAPUserPassword" }, c => Assert.Contains(c, erros));
            // Post refuses an id that is already filled, and Put refuses a missing one.
            Assert.Contains("Id", Erros(validador, new ServiceConnection { Id = "1" }, "Post"));
            var atualizacao = Erros(validador, new ServiceConnection(), "Put");
            Assert.Contains("Id", atualizacao);
            // An update that does not change the passwords may send them blank.
            Assert.DoesNotContain("DBPassword", Erros(validador, new ServiceConnection { Id = "1" }, "Put"));
        }

        [Fact]
        public void ServiceValidator_refuses_empty_fields_and_actions_on_a_service_that_is_not_installed()
        {
            var validador = new ServiceValidator();
            // Assert.Equal on the list checks order and count: an empty Service under Post fails
            // on exactly these two properties.
            Assert.Equal(["Name", "ServiceConnectionId"], Erros(validador, new Service(), "Post"));
            Assert.Contains("AppName", Erros(validador, new Service { Id = "1" }, "install"));
            // The not-installed error is reported with its message as the property name. A fresh
            // Guid id names a service that was never installed.
            Assert.Contains("Serviço não instalado", validador.Validate(new Service { Id = Guid.NewGuid().ToString() }, o => o.IncludeRuleSets("stop")).Errors.Select(e => e.PropertyName));
            Assert.Contains("Id", Erros(validador, new Service(), "Delete"));
        }

        [Fact]
        public void DbConnectionString_gives_each_provider_its_string_and_refuses_an_unknown_one()
        {
            var conexao = new DbConnectionString { DBProvider = (int)ServiceProviderEnum.SqlServer, DBHost = "srv", InstanceName = "SQLEXP", DBName = "SBO", DBUser = "sa", DBPassword = "x" };
            // StartsWith leaves room for more settings after the password. The server part is the
            // host, a backslash and the instance.
            Assert.StartsWith(@"Server=srv\SQLEXP;Database=SBO;User Id=sa;Password=x;", conexao.ConnectionString);
            conexao.DBProvider = (int)ServiceProviderEnum.Hana2;
            // With a blank instance name, Hana2 gives a string with no instance part: UID, PWD,
            // SERVERNODE and CURRENTSCHEMA taken from the user, password, host and database.
            conexao.InstanceName = " ";
            Assert.Equal("DRIVER={HDBODBC};UID=sa;PWD=x;SERVERNODE=srv;CURRENTSCHEMA=SBO", conexao.ConnectionString);
            // Provider 3 is not handled, and reading ConnectionString throws
            // NotSupportedException.
            conexao.DBProvider = 3;
            Assert.Throws<NotSupportedException>(() => conexao.ConnectionString);
        }

        [Fact]
        public void Exceptions_map_to_their_http_status()
        {
            Assert.Equal(HttpStatusCode.Forbidden, new DetalhesDoProblemaException(HttpStatusCode.Forbidden, "x").ObterHttpStatusDaException());
            Assert.Equal(HttpStatusCode.NotFound, new RecursoNaoEncontradoException("x").ObterHttpStatusDaException());
            Assert.Equal(HttpStatusCode.BadRequest, new ValidationException("x").ObterHttpStatusDaException());
            // An exception of no mapped type gives 500.
            Assert.Equal(HttpStatusCode.InternalServerError, new Exception("x").ObterHttpStatusDaException());
        }

        [Fact]
        public void EventoLog_repository_finds_and_removes_a_log_by_its_id()
        {
            // A fresh database file in the temp folder for each run keeps ObterTodos down to the
            // one entry added here.
            var logs = new EventoLogLiteDbRepository(Path.Combine(Path.GetTempPath(), $"sytevel-log-{Guid.NewGuid()}.db"), new ServiceLiteDbRepositorio());
            logs.Incluir(new EventoLog { Message = "um" });
            var evento = Assert.Single(logs.ObterTodos());
            Assert.Equal("um", logs.ObterPorId(evento.Id.ToString()).Message);
            logs.Remover(evento.Id.ToString());
            Assert.Empty(logs.ObterTodos());
        }

        [Fact]
        public void Conversions_read_each_row_of_a_single_column_and_parse_nullable_guids_and_enums()
        {
            var tabela = new System.Data.DataTable();
            tabela.Columns.Add("DocEntry", typeof(int));
            tabela.Rows.Add(7);
            tabela.Rows.Add(9);
            // Each row of the single column gives one int, in row order: 7 then 9.
            Assert.Equal([7, 9], tabela.CreateDataReader().DataReaderMapToIntArray());
            var guid = Guid.NewGuid();
            // To parses into nullable types: a Guid from its string form and an enum from its
            // name.
            Assert.Equal(guid, guid.ToString().To<Guid?>());
            Assert.Equal(ServiceProviderEnum.Hana, "Hana".To<ServiceProviderEnum?>());
        }
    }
}
