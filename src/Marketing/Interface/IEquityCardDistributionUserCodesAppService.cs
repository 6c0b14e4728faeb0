using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Card holders' invite codes, made on first need and cached (not published remotely).
/// </summary>
public interface IEquityCardDistributionUserCodesAppService : IApplicationService
{
    Task<EquityCardDistributionUserCodesDto> SelectAsync();

    Task<EquityCardDistributionUserCodesDto> GetByUserIdAsync(Guid userId);

    Task<EquityCardDistributionUserCodesDto> CreateAsync(Guid userId);

    Task<EquityCardDistributionUserCodesCacheItems> GetAsync(Guid userId);
}
