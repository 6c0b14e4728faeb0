using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A user's favourite SKU, with the goods and SKU fields as they were when it was added.
/// </summary>
public class GoodsCollect : AggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid UserId { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuCode { get; set; }

    public string SkuName { get; set; }

    public decimal Price { get; set; }

    public string Thumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public DateTime CreateTime { get; set; }
}
