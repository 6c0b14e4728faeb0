using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Card holders' invite codes, made on first need and cached (admin, not published remotely).
/// </summary>
public interface IEquityCardDistributionUserCodesAdminAppService : IApplicationService
{
    Task<EquityCardDistributionUserCodesDto> CreateAsync(Guid userId);

    Task<EquityCardDistributionUserCodesDto> SelectAsync(Guid userId);

    Task<EquityCardDistributionUserCodesCacheItems> GetAsync(Guid userId);

    Task<EquityCardDistributionUserCodesCacheItems> GetAsync(string inviteCode);
}
