using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes and changes a goods' introduction and settings; the caller saves them through IGoodsInfoRepository.
/// </summary>
public class GoodsInfoManager : DomainService
{
    public Task<GoodsInfo> CreateAsync(Guid siteId, string siteCode, Guid goodsId, string content, string config) =>
        Task.FromResult(new GoodsInfo { SiteId = siteId, SiteCode = siteCode, GoodsId = goodsId, Content = content, Config = config });

    public Task UpdateContentAsync(GoodsInfo goodsInfo, string content)
    {
        goodsInfo.Content = content;
        return Task.CompletedTask;
    }

    public Task UpdateConfigAsync(GoodsInfo goodsInfo, string config)
    {
        goodsInfo.Config = config;
        return Task.CompletedTask;
    }
}
