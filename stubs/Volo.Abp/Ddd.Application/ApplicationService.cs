// Stand-in for ABP's Volo.Abp.Ddd.Application and its contracts (packages not served): the application
// service base and the DTOs the project uses.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    [DependsOn(typeof(AbpDddDomainModule), typeof(AbpAuthorizationModule), typeof(AbpAutoMapperModule))]
    public class AbpDddApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    /// <summary>Every interface call runs in a unit of work; services are resolved lazily from LazyServiceProvider.</summary>
    public abstract class ApplicationService : IApplicationService, ITransientDependency, IUnitOfWorkEnabled
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        /// <summary>The localization resource of the service's texts.</summary>
        protected Type LocalizationResource { get; set; }

        /// <summary>The context type of the IObjectMapper&lt;TContext&gt; that ObjectMapper uses; null takes the default mapper.</summary>
        protected Type ObjectMapperContext { get; set; }

        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

        /// <summary>The service's logger, named after its class.</summary>
        protected ILogger Logger => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName);

        protected IUnitOfWorkManager UnitOfWorkManager => LazyServiceProvider.LazyGetRequiredService<IUnitOfWorkManager>();

        /// <summary>The unit of work the call runs in, or null outside one.</summary>
        protected IUnitOfWork CurrentUnitOfWork => UnitOfWorkManager.Current;

        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();

        protected IObjectMapper ObjectMapper => ObjectMapperContext == null
            ? LazyServiceProvider.LazyGetRequiredService<IObjectMapper>()
            : (IObjectMapper)LazyServiceProvider.LazyGetRequiredService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext));
    }
}

namespace Volo.Abp.Application.Dtos
{
    public interface IPagedResultRequest
    {
        int SkipCount { get; set; }
        int MaxResultCount { get; set; }
    }

    public class PagedAndSortedResultRequestDto : IPagedResultRequest
    {
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }

    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }
        /// <summary>The page's items; empty, never null, when none were set.</summary>
        public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }
    }
}

namespace System.Linq
{
    public static class AbpPagedResultRequestExtensions
    {
        /// <summary>Skips SkipCount rows and takes MaxResultCount.</summary>
        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, IPagedResultRequest request) =>
            query.PageBy(request.SkipCount, request.MaxResultCount);
    }
}
