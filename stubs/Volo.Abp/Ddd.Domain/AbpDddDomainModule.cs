// Stand-in for ABP's Volo.Abp.Ddd.Domain module and DomainService (package not served).
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.Domain
{
    [DependsOn(typeof(AbpUnitOfWorkModule), typeof(AbpCachingModule))]
    public class AbpDddDomainModule : AbpModule
    {
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    /// <summary>Base of the *Manager domain services; registered as transient by convention.</summary>
    public abstract class DomainService : IDomainService
    {
    }
}
