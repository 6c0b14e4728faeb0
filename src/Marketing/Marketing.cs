using System.ComponentModel.DataAnnotations.Schema;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Enum;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A promotion: runs from StartTime to EndTime while Status is 1 (MarketingStatus), for all goods or for the
/// goods it lists (MarketingActivityGoods); Config holds its terms as JSON.
/// </summary>
public class Marketing : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Marketing()
    {
    }

    public Marketing(Guid id) : base(id)
    {
    }

    public Guid? TenantId { get; set; }

    /// <summary>
    /// The app (Site.Application) it belongs to.
    /// </summary>
    public Guid AppId { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    /// <summary>
    /// The site and channel of SiteCode and ChannelCode, and the session it runs in (the older admin's model).
    /// </summary>
    public Guid SiteId { get; set; }

    public Guid ChannelId { get; set; }

    public Guid? MarketingSessionId { get; set; }

    public string ImgUrl { get; set; }

    /// <summary>
    /// Minutes an unpaid order of it stays open.
    /// </summary>
    public int OrderExpire { get; set; }

    /// <summary>
    /// Whether order reductions and points may be used with it.
    /// </summary>
    public bool UseReduction { get; set; }

    public bool UseRedeemPoints { get; set; }

    /// <summary>
    /// The config template (MarketingConfig) it was made from.
    /// </summary>
    public Guid ConfigId { get; set; }

    public int DiscountType { get; set; }

    /// <summary>
    /// The sites it runs on.
    /// </summary>
    public List<string> SiteIds { get; set; } = new List<string>();

    public bool ShowOriginGoodsPrice { get; set; }

    public bool ShowOrderPromotionTip { get; set; }

    public bool IsRecommend { get; set; }

    /// <summary>
    /// The goods it lists.
    /// </summary>
    public List<MarketingActivityGoods> MarketingActivityGoods { get; set; } = new List<MarketingActivityGoods>();

    public string Title { get; set; }

    public string Tag { get; set; }

    public ShopMarketingType Type { get; set; }

    public Status Status { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public ShopMarketingGoodsJoinType GoodsJoinType { get; set; }

    public string Config { get; set; }

    /// <summary>
    /// Whether coupons may be used on the goods it covers.
    /// </summary>
    public bool UseCoupon { get; set; }

    /// <summary>
    /// The member levels it is for, comma-separated ids.
    /// </summary>
    public string LevelIds { get; set; }

    /// <summary>
    /// The order discount of the older model: FullReduction off, or Discount from Amount on.
    /// </summary>
    public EffectiveCondition EffectiveCondition { get; set; }

    public decimal FullReduction { get; set; }

    public decimal Amount { get; set; }

    public decimal Discount { get; set; }

    /// <summary>
    /// The older model's shop, deletion state and introduction.
    /// </summary>
    public Guid ShopId { get; set; }

    public DataStatus DataStatus { get; set; }

    public string Introduce { get; set; }

    public void SetGoodsJoinType(ShopMarketingGoodsJoinType goodsJoinType) => GoodsJoinType = goodsJoinType;

    /// <summary>
    /// Lists the goods or SKUs (with their purchase limit) in the promotion, rows of its type; they are saved with it.
    /// </summary>
    public void MarketingActivityGoodsJoin(List<(ShopMarketingGoodType goodType, Guid putGoodId, Guid skuId, int goodsLimitNum)> goods)
    {
        foreach (var (goodType, putGoodId, skuId, goodsLimitNum) in goods)
        {
            MarketingActivityGoods.Add(new MarketingActivityGoods(Id, putGoodId, goodType, skuId, goodsLimitNum) { Type = Type });
        }
    }

    /// <summary>
    /// The older name of StartTime.
    /// </summary>
    [NotMapped]
    public DateTime BeginTime { get => StartTime; set => StartTime = value; }

    /// <summary>
    /// The older name of Title.
    /// </summary>
    [NotMapped]
    public string Name { get => Title; set => Title = value; }
}
