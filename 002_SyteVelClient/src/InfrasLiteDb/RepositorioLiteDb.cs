/*
 * Abstract LiteDB repository contract; subclasses open the database at CaminhoBanco on each call,
 * and a null path makes InfraLiteDb.GetDatabase fall back to its default database file.
 */
using LiteDB;

namespace SyteVel.Client.InfrasLiteDb
{
    public abstract class RepositorioLiteDb<T>
    {
        protected string CaminhoBanco { get; set; }

        public RepositorioLiteDb(string? caminhoBanco = null)
        {
            CaminhoBanco = caminhoBanco;
        }
        public abstract void Incluir(T item);
        public abstract void Remover(string id);
        public abstract void Atualizar(T item);
        public abstract T ObterPorId(string id);
        public abstract IEnumerable<T> ObterTodos();
        public abstract ILiteQueryable<T> ObterQuery();
    }



}
