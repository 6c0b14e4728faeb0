using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// Puts a goods in a category of a site's channel.
/// </summary>
public class GoodsCategories : AggregateRoot<Guid>
{
    public Guid GoodsId { get; set; }

    public Guid CategoryId { get; set; }

    public Guid ChannelId { get; set; }

    public string ChannelCode { get; set; }

    public Guid SiteId { get; set; }

    public string SiteCode { get; set; }
}
