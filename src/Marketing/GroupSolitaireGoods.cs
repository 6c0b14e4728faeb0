using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A SKU of a group solitaire, with how many have been bought.
/// </summary>
public class GroupSolitaireGoods : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid GroupSolitaireId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuName { get; set; }

    public int PurchaseCount { get; set; }
}
