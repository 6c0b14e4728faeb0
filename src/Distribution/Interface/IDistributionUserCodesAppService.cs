using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Marketing.CacheItems;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// Users' invite codes, made on first need and cached (not published remotely).
/// </summary>
public interface IDistributionUserCodesAppService : IApplicationService
{
    Task CreateFunctionAsync(Guid userId);

    Task<DistributionUserCodesDto> SelectAsync();

    Task<DistributionUserCodesCacheItems> GetAsync(Guid userId);
}
