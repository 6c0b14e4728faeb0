using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Coupon.Manager;

/// <summary>
/// Makes a coupon's SKU links; the caller saves them through ICouponsGoodsRepository.
/// </summary>
public class CouponsGoodsManager : DomainService
{
    public Task<CouponsGoods> CreateAsync(string siteCode, Guid couponsId, Guid goodsId, string goodsName, Guid skuId, string skuName) =>
        Task.FromResult(new CouponsGoods { SiteCode = siteCode, CouponsId = couponsId, GoodsId = goodsId, GoodsName = goodsName, SkuId = skuId, SkuName = skuName });
}
