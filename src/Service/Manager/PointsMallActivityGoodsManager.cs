using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Service.Manager;

/// <summary>
/// Makes and changes points-mall activity goods; the caller saves them through IPointsMallActivityGoodsRepository.
/// </summary>
public class PointsMallActivityGoodsManager : DomainService
{
    public Task<PointsMallActivityGoods> CreateAsync(string siteCode, Guid activityId, Guid goodsId, string goodsName, Guid skuId, string skuName,
        int releaseCount, int remainderCount, int points, decimal money) =>
        Task.FromResult(new PointsMallActivityGoods
        {
            SiteCode = siteCode, ActivityId = activityId, GoodsId = goodsId, GoodsName = goodsName, SkuId = skuId, SkuName = skuName,
            ReleaseCount = releaseCount, RemainderCount = remainderCount, Points = points, Money = money
        });

    /// <summary>One more of the goods has been exchanged.</summary>
    public Task UpdateRemainderCount(PointsMallActivityGoods activityGoods)
    {
        activityGoods.RemainderCount -= 1;
        return Task.CompletedTask;
    }
}
