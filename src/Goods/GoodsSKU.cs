using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A sellable variant (规格) of a goods, with its own price.
/// </summary>
public class GoodsSKU : FullAuditedAggregateRoot<Guid>
{
    public Guid GoodsId { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public string Thumb { get; set; }
}
