using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes promotion config templates; the caller saves them through IMarketingConfigRepository.
/// </summary>
public class MarketingConfigManager : DomainService
{
    public Task<MarketingConfig> CreateAsync(string title, ShopMarketingType type, Guid appId, string config) =>
        Task.FromResult(new MarketingConfig { Title = title, Type = type, AppId = appId, Config = config });

    public Task UpdateAsync(MarketingConfig marketingConfig, string title, string config)
    {
        marketingConfig.Title = title;
        marketingConfig.Config = config;
        return Task.CompletedTask;
    }
}
