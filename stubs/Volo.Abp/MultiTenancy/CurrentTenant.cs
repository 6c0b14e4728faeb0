// Stand-in for ABP's Volo.Abp.MultiTenancy (package not served): the tenant comes from the principal's tenant
// claim unless a caller changes it for its flow.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.MultiTenancy
{
    /// <summary>An entity owned by a tenant; AbpDbContext filters it by the current tenant and fills TenantId on insert.</summary>
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }

        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly ICurrentPrincipalAccessor _principalAccessor;
        private readonly AsyncLocal<Tuple<Guid?>> _changed = new();

        public CurrentTenant(ICurrentPrincipalAccessor principalAccessor)
        {
            _principalAccessor = principalAccessor;
        }

        public Guid? Id => _changed.Value != null ? _changed.Value.Item1 : _principalAccessor.Principal.FindGuid(AbpClaimTypes.TenantId);

        public IDisposable Change(Guid? id)
        {
            var previous = _changed.Value;
            _changed.Value = Tuple.Create(id);
            return new DisposeAction(() => _changed.Value = previous);
        }
    }
}
