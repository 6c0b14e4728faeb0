using System.ComponentModel.DataAnnotations.Schema;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A sellable variant (规格) of a goods, with its own price and stock.
/// </summary>
public class GoodsSKU : FullAuditedAggregateRoot<Guid>
{
    public GoodsSKU()
    {
    }

    public GoodsSKU(Guid id) : base(id)
    {
    }

    public Guid GoodsId { get; set; }

    public Guid SiteId { get; set; }

    public string SiteCode { get; set; }

    public Guid ChannelId { get; set; }

    public string ChannelCode { get; set; }

    public string Code { get; set; }

    public string BarCode { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal CostPrice { get; set; }

    public decimal OriginalPrice { get; set; }

    public int Stock { get; set; }

    /// <summary>How many have been ordered.</summary>
    public int SaleOut { get; set; }

    public int MinBuy { get; set; }

    /// <summary>
    /// The most one order takes; 0 is no limit.
    /// </summary>
    public int MaxBuy { get; set; }

    public ReduceStockType ReduceStockType { get; set; }

    public string Thumb { get; set; }

    public string Images { get; set; }

    /// <summary>Images under the salesperson page's name.</summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string Image { get => Images; set => Images = value; }

    public int Type { get; set; }

    public Guid DeliveryTemplateId { get; set; }

    public int Sort { get; set; }

    /// <summary>
    /// 1 is on sale (GoodsSKUStatus).
    /// </summary>
    public int Status { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// The member-card prices, a JSON array of EquityCardPriceDto.
    /// </summary>
    public string EquityCardPrice { get; set; }

    public long LMSkuId { get; set; }

    public int SalesVolume { get; set; }

    /// <summary>
    /// The name of IsDefault in the requests and the group solitaire.
    /// </summary>
    [NotMapped]
    public bool IsDefaults { get => IsDefault; set => IsDefault = value; }

    /// <summary>
    /// The older name of Name.
    /// </summary>
    [NotMapped]
    public string SkuName { get => Name; set => Name = value; }

    /// <summary>
    /// The older name of the SKU's selling price.
    /// </summary>
    [NotMapped]
    public decimal? MarketingPrice { get => Price; set => Price = value ?? 0; }

    /// <summary>
    /// More settings as a JSON object, e.g. the promotion purchase limit (GoodsConsts.CommonGoods.SecKillGoodsLimit).
    /// </summary>
    public string AdditionalInfo { get; set; }

    /// <summary>
    /// The older model's shop and deletion state.
    /// </summary>
    public Guid ShopId { get; set; }

    public QuaviNia.XTime.Enum.DataStatus DataStatus { get; set; }

    /// <summary>
    /// The older name of Stock.
    /// </summary>
    [NotMapped]
    public int SpuStock { get => Stock; set => Stock = value; }
}
