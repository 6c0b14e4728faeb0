using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Rules over a promotion's goods rows.
/// </summary>
public class MarketingActivityGoodsManager : DomainService
{
    /// <summary>
    /// The SKUs of the promotion's rows that other promotions also hold.
    /// </summary>
    public List<Guid> SetExistSkuToMarketingActivity(List<MarketingActivityGoods> marketingActivityGoods, List<Guid> otherSkuIds, Marketing marketing) =>
        marketingActivityGoods.Where(x => x.MarketingId == marketing.Id && otherSkuIds.Contains(x.SkuId)).Select(x => x.SkuId).Distinct().ToList();
}
