// Stand-in for ABP's Volo.Abp.Uow (package not served). The outermost unit of work owns a service scope, the
// DbContexts made in it and one transaction each; CompleteAsync saves and commits, disposing without it rolls
// back, and RollbackAsync rolls back at once so that a later CompleteAsync saves nothing. A unit begun inside
// another joins it.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Volo.Abp.Uow
{
    /// <summary>
    /// This stub's attribute carries no settings. ABP's attribute also has IsTransactional,
    /// Timeout, IsolationLevel and IsDisabled, so here no attribute can switch a unit off.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute
    {
    }

    /// <summary>Every interface method of an implementing class runs in a unit of work.</summary>
    public interface IUnitOfWorkEnabled
    {
    }

    public interface IUnitOfWork : IDisposable
    {
        /// <summary>Raised once the unit has committed or rolled back and let go of its scope.</summary>
        event EventHandler Disposed;

        Task CompleteAsync(CancellationToken cancellationToken = default);

        Task RollbackAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Current { get; }

        IUnitOfWork Begin(bool requiresNew = false);
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        private readonly AsyncLocal<UnitOfWork> _current = new();
        private readonly IServiceScopeFactory _scopeFactory;

        public UnitOfWorkManager(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
        }

        public IUnitOfWork Current => _current.Value;

        public IUnitOfWork Begin(bool requiresNew = false)
        {
            var outer = _current.Value;
            if (outer != null && !requiresNew)
            {
                return new JoinedUnitOfWork(outer);
            }

            var unitOfWork = new UnitOfWork(_scopeFactory.CreateScope(), () => _current.Value = outer);
            _current.Value = unitOfWork;
            return unitOfWork;
        }

        /// <summary>A unit begun inside another: the outer one saves and commits.</summary>
        private sealed class JoinedUnitOfWork : IUnitOfWork
        {
            private readonly UnitOfWork _outer;

            public JoinedUnitOfWork(UnitOfWork outer)
            {
                _outer = outer;
            }

            public event EventHandler Disposed
            {
                add => _outer.Disposed += value;
                remove => _outer.Disposed -= value;
            }

            public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

            public Task RollbackAsync(CancellationToken cancellationToken = default) => _outer.RollbackAsync(cancellationToken);

            public void Dispose()
            {
            }
        }
    }

    public class UnitOfWork : IUnitOfWork
    {
        private readonly IServiceScope _scope;
        private readonly Action _onDisposed;
        private readonly Dictionary<Type, DbContext> _dbContexts = new();
        private readonly List<IDbContextTransaction> _transactions = new();
        private bool _completed;
        private bool _rolledBack;

        public event EventHandler Disposed;

        public UnitOfWork(IServiceScope scope, Action onDisposed)
        {
            _scope = scope;
            _onDisposed = onDisposed;
        }

        /// <summary>The unit's DbContext of the type, made from the unit's scope on first use with its transaction begun.</summary>
        public async Task<TDbContext> GetOrAddDbContextAsync<TDbContext>(CancellationToken cancellationToken = default) where TDbContext : DbContext
        {
            if (_dbContexts.TryGetValue(typeof(TDbContext), out var existing))
            {
                return (TDbContext)existing;
            }

            var dbContext = _scope.ServiceProvider.GetRequiredService<TDbContext>();
            (dbContext as IAbpEfCoreDbContext)?.Initialize(_scope.ServiceProvider);
            _dbContexts[typeof(TDbContext)] = dbContext;
            _transactions.Add(await dbContext.Database.BeginTransactionAsync(cancellationToken));
            return dbContext;
        }

        /// <summary>
        /// Nothing here guards against a second call, which saves and commits again. ABP's unit
        /// throws once completion has already been requested.
        /// </summary>
        public async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            if (_rolledBack)
            {
                return;
            }

            foreach (var dbContext in _dbContexts.Values)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }

            foreach (var transaction in _transactions)
            {
                await transaction.CommitAsync(cancellationToken);
            }

            _completed = true;
        }

        public async Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            foreach (var transaction in _transactions)
            {
                await transaction.RollbackAsync(cancellationToken);
                await transaction.DisposeAsync();
            }

            _transactions.Clear();
            _rolledBack = true;
        }

        /// <summary>
        /// Nothing here stops a second Dispose from running the whole body again, disposing the
        /// scope twice and raising Disposed twice. ABP's unit returns at once when it is already
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var transaction in _transactions)
            {
                if (!_completed)
                {
                    transaction.Rollback();
                }

                transaction.Dispose();
            }

            _scope.Dispose();
            _onDisposed();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Runs a method in a unit of work where its class or method asks for one.</summary>
    public class UnitOfWorkInterceptor : AbpInterceptor, ITransientDependency
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public UnitOfWorkInterceptor(IUnitOfWorkManager unitOfWorkManager)
        {
            _unitOfWorkManager = unitOfWorkManager;
        }

        public override async Task InterceptAsync(IAbpMethodInvocation invocation)
        {
            if (!IsUnitOfWorkType(invocation.TargetObject.GetType()) && !invocation.Method.IsDefined(typeof(UnitOfWorkAttribute), true))
            {
                await invocation.ProceedAsync();
                return;
            }

            using var unitOfWork = _unitOfWorkManager.Begin();
            await invocation.ProceedAsync();
            await unitOfWork.CompleteAsync();
        }

        public static bool IsUnitOfWorkType(Type type) =>
            typeof(IUnitOfWorkEnabled).IsAssignableFrom(type) || type.IsDefined(typeof(UnitOfWorkAttribute), true);

        public static bool HasUnitOfWorkMethod(Type type) =>
            type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.IsDefined(typeof(UnitOfWorkAttribute), true));
    }

    public class AbpUnitOfWorkModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.OnRegistered(registered =>
            {
                if (UnitOfWorkInterceptor.IsUnitOfWorkType(registered.ImplementationType) || UnitOfWorkInterceptor.HasUnitOfWorkMethod(registered.ImplementationType))
                {
                    registered.Interceptors.TryAdd<UnitOfWorkInterceptor>();
                }
            });
        }
    }
}
