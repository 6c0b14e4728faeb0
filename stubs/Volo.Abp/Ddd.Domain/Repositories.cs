// Stand-in for ABP's Volo.Abp.Ddd.Domain repository contracts (package not served): the members the project
// calls. EfCoreRepository in ../EntityFrameworkCore implements them over EF Core.
using System.Linq.Expressions;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Repositories
{
    /// <summary>Also a query over the entity's table (with the data filters), valid inside the unit of work.</summary>
    public interface IRepository<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        /// <summary>The query over the entity's table, as older ABP versions named it.</summary>
        IQueryable<TEntity> GetQueryable();

        /// <summary>The one entity that matches, or null; more than one match throws.</summary>
        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default);

        /// <summary>An EF Core query over the entity's table, with the data filters applied; valid inside the unit of work.</summary>
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>The one entity that matches; throws EntityNotFoundException when there is none.</summary>
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default);

        Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>Deletes every entity that matches.</summary>
        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default);
    }

    public interface IRepository<TEntity, TKey> : IRepository<TEntity> where TEntity : class, IEntity<TKey>
    {
        /// <summary>The entity with the id; throws EntityNotFoundException when there is none.</summary>
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        /// <summary>Deletes the entity with the id; nothing happens when there is none.</summary>
        Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default);
    }
}
