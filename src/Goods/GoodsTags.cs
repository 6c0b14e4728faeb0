using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A tag (Site.Tag.Tags) given to a goods, with the tag's name.
/// </summary>
public class GoodsTags : AggregateRoot<Guid>
{
    public Guid GoodsId { get; set; }

    public Guid TagId { get; set; }

    public string TagName { get; set; }
}
