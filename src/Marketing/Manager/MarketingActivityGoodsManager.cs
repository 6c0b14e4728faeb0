using QuaviNia.XTime.Shop.Enum;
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

    /// <summary>
    /// Takes count out of the row's promotion stock for a payment, or puts it back for a restock.
    /// </summary>
    public Task UpdateStockAsync(MarketingActivityGoods marketingActivityGoods, int count, GoodsStockAdjustmentType type)
    {
        marketingActivityGoods.Stock += type == GoodsStockAdjustmentType.Payment ? -count : count;
        return Task.CompletedTask;
    }
}
