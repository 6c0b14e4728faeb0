// Stand-in for ABP's IAsyncQueryableExecuter (Volo.Abp.Ddd.Domain, not served) and its EF Core provider: the
// application service's AsyncExecuter, running a query asynchronously through EF Core.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<long> LongCountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);

        Task<T> SingleOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Every call here goes straight to EF Core's async extensions, so a query whose provider is
    /// not EF Core's throws. ABP's executer instead runs such a query synchronously.
    /// </summary>
    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.ToListAsync(queryable, cancellationToken);

        public Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.CountAsync(queryable, cancellationToken);

        public Task<long> LongCountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.LongCountAsync(queryable, cancellationToken);

        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.FirstOrDefaultAsync(queryable, cancellationToken);

        public Task<T> SingleOrDefaultAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default) =>
            EntityFrameworkQueryableExtensions.SingleOrDefaultAsync(queryable, cancellationToken);
    }
}
