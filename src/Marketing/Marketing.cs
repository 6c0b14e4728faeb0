using System.ComponentModel.DataAnnotations.Schema;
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
    public Guid? TenantId { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Tag { get; set; }

    public ShopMarketingType Type { get; set; }

    public int Status { get; set; }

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
    /// The older name of StartTime.
    /// </summary>
    [NotMapped]
    public DateTime BeginTime { get => StartTime; set => StartTime = value; }
}
