/*
 * Stores Service records in the LiteDB Service collection at CaminhoBanco, opening and disposing
 * the database on each call except ObterQuery. ObterPorId is the only read that joins a service
 * with its ServiceConnection and decrypts that connection's passwords; ObterTodos and ObterQuery
 * return services as they are stored.
 */
using SyteVel.Client.InfrasLiteDb;
using LiteDB;
using System;
using System.Collections.Generic;

namespace SyteVel.Client.ServicesConnection
{
    /// <summary>
    /// Repositório para Serviço
    /// </summary>
    public class ServiceLiteDbRepositorio : RepositorioLiteDb<Service>
    {
        private readonly InfraLiteDb _infraLiteDb;

        public ServiceLiteDbRepositorio(string caminhoBanco = null) : base(caminhoBanco)
        {
            _infraLiteDb = new InfraLiteDb();

        }

        public override void Incluir(Service service)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<Service>();
                // Only Service fields are stored; LiteDB ignores Connection and Definition, so the
                // connection must be saved through its own repository.
                col.Insert(service);
            }

        }

        public override void Remover(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<Service>();
                col.Delete(id);
            }
        }

        public override void Atualizar(Service service)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<Service>();
                col.Update(service);
            }
        }

        public override Service ObterPorId(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var colService = db.GetCollection<Service>();
                var colConnection = db.GetCollection<ServiceConnection>();
                // A missing service or connection throws NullReferenceException carrying the
                // missing Id, instead of returning null as the connection repository does.
                var service = colService.FindOne(x => x.Id == id) ?? throw new NullReferenceException($"Não encontrado servico com o Id [{id}]");
                // The connection is read through the same open database, so both collections must
                // live in one file.
                service.Connection = colConnection.FindOne(x => x.Id == service.ServiceConnectionId) ?? throw new NullReferenceException($"Não encontrado servico com o Id [{service.ServiceConnectionId}]");

                // DecryptString returns an empty string for null or empty input, so unset
                // passwords come back empty rather than null.
                service.Connection.DBPassword = CryptoHelper.DecryptString(service.Connection.DBPassword);
                service.Connection.SAPUserPassword =  CryptoHelper.DecryptString(service.Connection.SAPUserPassword);

                return service;
            }
        }

        public override IEnumerable<Service> ObterTodos()
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<Service>();
                // Read before the database is disposed; FindAll alone runs only when enumerated.
                var service = col.FindAll().ToList();
                return service;
            }
        }

        public override ILiteQueryable<Service> ObterQuery()
        {
            // The query runs after this method returns, so the database stays open (shared mode opens the file per query).
            var db = _infraLiteDb.GetDatabase(CaminhoBanco);
            {
                var col = db.GetCollection<Service>();
                var query = col.Query();
                return query;
            }
        }
    }
}
