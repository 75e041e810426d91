using LiteDB;
using SyteVel.Services.Domain.Requests;

namespace SyteVel.Services.Domain.Extensions.LiteDbQueries
{
    public static class LiteDbQueryExtensions
    {
        /// <summary>
        /// Pagina starts at 1; without Pagina and TamanhoPagina the whole query is returned.
        /// </summary>
        public static ILiteQueryableResult<T> WithPagination<T>(this ILiteQueryable<T> query, PaginacaoFilters filters)
        {
            if (filters?.Pagina is not > 0 || filters.TamanhoPagina is not > 0)
                return query;

            return query.Skip((filters.Pagina.Value - 1) * filters.TamanhoPagina.Value).Limit(filters.TamanhoPagina.Value);
        }
    }
}
