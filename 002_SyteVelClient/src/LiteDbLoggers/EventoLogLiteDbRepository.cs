using SyteVel.Client.InfrasLiteDb;
using SyteVel.Client.ServicesConnection;
using LiteDB;
using System;
using System.Collections.Generic;

namespace SyteVel.Client.LiteDbLoggers
{
    public class EventoLogLiteDbRepository : RepositorioLiteDb<EventoLog>
    {
        private readonly InfraLiteDb _infraLiteDb;
        private const int UmaTentativa = 1;
        private readonly RepositorioLiteDb<Service> _serviceLiteDbRepositorio;

        public EventoLogLiteDbRepository(string caminhoBanco, RepositorioLiteDb<Service> serviceLiteDbRepositorio)
            : base(caminhoBanco)
        {
            _serviceLiteDbRepositorio = serviceLiteDbRepositorio;
            _infraLiteDb = new InfraLiteDb();
        }

        public override EventoLog ObterPorId(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<EventoLog>();
                var eventoLog = col.FindById(new ObjectId(id));
                return eventoLog;
            }
        }

        public override IEnumerable<EventoLog> ObterTodos()
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<EventoLog>();
                // Read before the database is disposed; FindAll alone runs only when enumerated.
                var eventoLog = col.FindAll().ToList();
                return eventoLog;
            }
        }

        public override LiteDB.ILiteQueryable<EventoLog> ObterQuery()
        {
            // The query runs after this method returns, so the database stays open (shared mode opens the file per query).
            var db = _infraLiteDb.GetDatabase(CaminhoBanco);
            {
                var col = db.GetCollection<EventoLog>();
                var logQuery = col.Query();
                return logQuery;
            }

        }

        public override void Incluir(EventoLog eventoLog)
        {

            var service = _serviceLiteDbRepositorio.ObterQuery().WithLogDatabaseName(CaminhoBanco ?? string.Empty).FirstOrDefault() ;

            var i = 0;
            while (i <= 2)
            {
                try
                {
                    var caminho = CaminhoBanco + ObterComplementoCaminhoBanco(i, service); 
                    using (var db = _infraLiteDb.GetDatabase(caminho))
                    {
                        var col = db.GetCollection<EventoLog>();

                        col.Insert(eventoLog);
                        // A log database of no service (the admin's own, or one whose service was removed) has no counter to keep.
                        if (service != null) _serviceLiteDbRepositorio.Atualizar(service);
                        break;
                    }

                }
                catch (Exception)
                {
                    if (i == 2) throw;
                }

                i++;
            }

        }

        private static string ObterComplementoCaminhoBanco(int tentativa, Service servico)
        {

            if (tentativa == 0)
            {
                return string.Empty;
            }

            switch (tentativa)
            {
                case UmaTentativa:
                    {
                        // é segunda tentativa tenta criar no mesmo dia com o contador
                        return $"_{DateTime.Now:yyyy-MM-dd}_{servico.Counter}";
                    }
                default:
                    {
                        servico.Counter += 1;

                        return $"_{DateTime.Now:yyyy-MM-dd}_{servico.Counter}";

                    }

            }

        }

        public override void Remover(string id)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<EventoLog>();
                // The key is stored as an ObjectId, so the id text is turned back into one, as in ObterPorId.
                col.Delete(new ObjectId(id));
            }
        }

        public override void Atualizar(EventoLog eventoLog)
        {
            using (var db = _infraLiteDb.GetDatabase(CaminhoBanco))
            {
                var col = db.GetCollection<EventoLog>();
                col.Update(eventoLog);
            }
        }


    }
}
