// Stand-in for ABP's Volo.Abp.EntityFrameworkCore (package not served): a DbContext base that filters
// soft-deleted rows and other tenants' rows, fills tenant and audit fields and turns deletes of ISoftDelete
// entities into updates; repositories over it; registration of a default repository for each entity.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Auditing;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.EntityFrameworkCore
{
    public interface IAbpEfCoreDbContext
    {
        /// <summary>Gives the context the services of the unit of work that made it.</summary>
        void Initialize(IServiceProvider serviceProvider);
    }

    public abstract class AbpDbContext<TDbContext> : DbContext, IAbpEfCoreDbContext where TDbContext : DbContext
    {
        private static readonly MethodInfo ConfigureFiltersMethod =
            typeof(AbpDbContext<TDbContext>).GetMethod(nameof(ConfigureFilters), BindingFlags.Instance | BindingFlags.NonPublic);

        private IDataFilter _dataFilter;
        private ICurrentTenant _currentTenant;
        private ICurrentUser _currentUser;

        protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
        }

        protected bool IsSoftDeleteFilterEnabled => _dataFilter?.IsEnabled<ISoftDelete>() ?? true;

        protected bool IsMultiTenantFilterEnabled => _dataFilter?.IsEnabled<IMultiTenant>() ?? true;

        protected Guid? CurrentTenantId => _currentTenant?.Id;

        public void Initialize(IServiceProvider serviceProvider)
        {
            _dataFilter = serviceProvider.GetRequiredService<IDataFilter>();
            _currentTenant = serviceProvider.GetRequiredService<ICurrentTenant>();
            _currentUser = serviceProvider.GetRequiredService<ICurrentUser>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(t => t.BaseType == null).ToList())
            {
                ConfigureFiltersMethod.MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
            }
        }

        private void ConfigureFilters<TEntity>(ModelBuilder modelBuilder) where TEntity : class
        {
            var softDelete = typeof(ISoftDelete).IsAssignableFrom(typeof(TEntity));
            var multiTenant = typeof(IMultiTenant).IsAssignableFrom(typeof(TEntity));
            Expression<Func<TEntity, bool>> filter = (softDelete, multiTenant) switch
            {
                (true, true) => e => (!IsSoftDeleteFilterEnabled || !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted)))
                                     && (!IsMultiTenantFilterEnabled || EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId),
                (true, false) => e => !IsSoftDeleteFilterEnabled || !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted)),
                (false, true) => e => !IsMultiTenantFilterEnabled || EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId,
                _ => null
            };
            if (filter != null)
            {
                modelBuilder.Entity<TEntity>().HasQueryFilter(filter);
            }
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            ApplyAbpConcepts();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            ApplyAbpConcepts();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        private void ApplyAbpConcepts()
        {
            var now = DateTime.Now;
            var userId = _currentUser?.Id;
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        if (entry.Entity is IMultiTenant { TenantId: null } && _currentTenant?.Id != null)
                        {
                            entry.Property(nameof(IMultiTenant.TenantId)).CurrentValue = _currentTenant.Id;
                        }

                        if (entry.Entity is ICreationAuditedObject created)
                        {
                            // CreationTime is always overwritten here, unlike ABP, which sets it
                            // only while it still holds the default value.
                            created.CreationTime = now;
                            created.CreatorId ??= userId;
                        }

                        break;
                    case EntityState.Modified when entry.Entity is IModificationAuditedObject modified:
                        modified.LastModificationTime = now;
                        modified.LastModifierId = userId;
                        break;
                    // Only entities with the deletion audit fields become soft deletes here, so an
                    // entity that implements ISoftDelete alone is really removed; ABP soft-deletes
                    // every ISoftDelete entity.
                    case EntityState.Deleted when entry.Entity is IDeletionAuditedObject deleted:
                        deleted.IsDeleted = true;
                        deleted.DeletionTime = now;
                        deleted.DeleterId = userId;
                        entry.State = EntityState.Modified;
                        break;
                }
            }
        }
    }

    public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    public class UnitOfWorkDbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public UnitOfWorkDbContextProvider(IUnitOfWorkManager unitOfWorkManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
        }

        public Task<TDbContext> GetDbContextAsync()
        {
            if (_unitOfWorkManager.Current is not UnitOfWork unitOfWork)
            {
                throw new AbpException($"A {typeof(TDbContext).Name} is only to be had inside a unit of work.");
            }

            return unitOfWork.GetOrAddDbContextAsync<TDbContext>();
        }
    }

    public class AbpEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient(typeof(IDbContextProvider<>), typeof(UnitOfWorkDbContextProvider<>));
        }
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    using Volo.Abp.EntityFrameworkCore;

    /// <summary>A repository over the unit of work's DbContext; each interface call runs in a unit of work.</summary>
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, IUnitOfWorkEnabled, ITransientDependency
        where TDbContext : DbContext
        where TEntity : class, IEntity<TKey>
    {
        private readonly IDbContextProvider<TDbContext> _dbContextProvider;

        public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        protected Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();

        protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

        /// <summary>Adds the entity's details (child collections) to a query; none by default.</summary>
        protected virtual IQueryable<TEntity> IncludeDetails(IQueryable<TEntity> query) => query;

        private async Task<IQueryable<TEntity>> QueryAsync(bool includeDetails)
        {
            var query = (await GetDbSetAsync()).AsQueryable();
            return includeDetails ? IncludeDetails(query) : query;
        }

        public async Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await (await QueryAsync(includeDetails)).Where(predicate).SingleOrDefaultAsync(cancellationToken);

        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false, CancellationToken cancellationToken = default) =>
            await (await QueryAsync(includeDetails)).Where(predicate).ToListAsync(cancellationToken);

        public async Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await (await QueryAsync(includeDetails)).SingleOrDefaultAsync(e => e.Id.Equals(id), cancellationToken);

        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await FindAsync(id, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

        /// <summary>Waits for the table on the thread pool, so that a caller's synchronization context is never blocked on it.</summary>
        public IQueryable<TEntity> GetQueryable() => Task.Run(GetDbSetAsync).GetAwaiter().GetResult();

        public Type ElementType => typeof(TEntity);

        public Expression Expression => GetQueryable().Expression;

        public IQueryProvider Provider => GetQueryable().Provider;

        public IEnumerator<TEntity> GetEnumerator() => GetQueryable().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            await dbContext.Set<TEntity>().AddAsync(entity, cancellationToken);
            await SaveIfAsync(dbContext, autoSave, cancellationToken);
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            if (dbContext.Entry(entity).State == EntityState.Detached)
            {
                dbContext.Update(entity);
            }

            await SaveIfAsync(dbContext, autoSave, cancellationToken);
            return entity;
        }

        public async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.Set<TEntity>().Remove(entity);
            await SaveIfAsync(dbContext, autoSave, cancellationToken);
        }

        public async Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var entity = await FindAsync(id, false, cancellationToken);
            if (entity != null)
            {
                await DeleteAsync(entity, autoSave, cancellationToken);
            }
        }

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true, CancellationToken cancellationToken = default) =>
            await FindAsync(predicate, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity));

        public async Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default) =>
            await (await QueryAsync(includeDetails)).ToListAsync(cancellationToken);

        public async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            await dbContext.Set<TEntity>().AddRangeAsync(entities, cancellationToken);
            await SaveIfAsync(dbContext, autoSave, cancellationToken);
        }

        public async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities)
            {
                await UpdateAsync(entity, false, cancellationToken);
            }

            await SaveIfAsync(await GetDbContextAsync(), autoSave, cancellationToken);
        }

        public async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.Set<TEntity>().RemoveRange(entities);
            await SaveIfAsync(dbContext, autoSave, cancellationToken);
        }

        public async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            var dbContext = await GetDbContextAsync();
            dbContext.Set<TEntity>().RemoveRange(await dbContext.Set<TEntity>().Where(predicate).ToListAsync(cancellationToken));
            await SaveIfAsync(dbContext, autoSave, cancellationToken);
        }

        private static async Task SaveIfAsync(DbContext dbContext, bool autoSave, CancellationToken cancellationToken)
        {
            if (autoSave)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

    public class AbpDbContextRegistrationOptions
    {
        internal bool DefaultRepositories { get; private set; }
        internal bool IncludeAllEntities { get; private set; }

        /// <summary>Registers IRepository for the context's aggregate roots, or for all its entities.</summary>
        public AbpDbContextRegistrationOptions AddDefaultRepositories(bool includeAllEntities = false)
        {
            DefaultRepositories = true;
            IncludeAllEntities = includeAllEntities;
            return this;
        }
    }

    public static class AbpEfCoreServiceCollectionExtensions
    {
        /// <summary>Registers IRepository&lt;TEntity&gt; and IRepository&lt;TEntity, TKey&gt; for the entities of the context's DbSet properties.</summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<AbpDbContextRegistrationOptions> optionsBuilder)
            where TDbContext : DbContext
        {
            var options = new AbpDbContextRegistrationOptions();
            optionsBuilder(options);
            if (!options.DefaultRepositories)
            {
                return services;
            }

            var entityTypes = typeof(TDbContext).GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GenericTypeArguments[0])
                .Where(t => options.IncludeAllEntities || typeof(IAggregateRoot).IsAssignableFrom(t));
            foreach (var entityType in entityTypes)
            {
                // An entity type without IEntity<TKey> makes Single throw here, unlike ABP, which
                // registers only IRepository<TEntity> for entities that have no single key.
                var keyType = entityType.GetInterfaces().Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>)).GenericTypeArguments[0];
                var repositoryType = typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType);
                // Only IRepository is registered, unlike ABP, which also registers the read-only
                // and basic repository interfaces for each entity.
                services.TryAddTransient(typeof(IRepository<>).MakeGenericType(entityType), repositoryType);
                services.TryAddTransient(typeof(IRepository<,>).MakeGenericType(entityType, keyType), repositoryType);
            }

            return services;
        }
    }
}
