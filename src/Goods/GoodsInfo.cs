/*
 * Stores one record per goods, keyed to it by GoodsId, holding a long HTML introduction and a JSON
 * settings string. It also keeps many flat price, stock, sales and flag columns. Nothing here
 * computes or checks them; whoever writes the record must keep them consistent.
 */
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A goods' introduction (Content, HTML) and its settings (Config, JSON of GoodsInfoConfigDto), with the
/// columns of the older goods-detail model.
/// </summary>
public class GoodsInfo : AggregateRoot<Guid>
{
    /// <summary>
    /// Both SiteId and SiteCode are stored, as GoodsManager does for Goods, so queries can filter
    /// on either column.
    /// </summary>
    public Guid SiteId { get; set; }

    public string SiteCode { get; set; }

    public Guid GoodsId { get; set; }

    public string Content { get; set; }

    public string Config { get; set; }

    public bool AllowComment { get; set; }

    public int CommentCount { get; set; }

    public int CommentPoints { get; set; }

    /// <summary>
    /// The money columns are decimal, so sums and differences stay exact in base ten.
    /// </summary>
    public decimal CommissionMoney { get; set; }

    public decimal CostPrice { get; set; }

    public decimal Deduct { get; set; }

    public string GoodsAttribute { get; set; }

    public string GoodsNumber { get; set; }

    public decimal GoodsPostage { get; set; }

    public decimal GoodsPrice { get; set; }

    public string GoodsSpec { get; set; }

    public int GoodsType { get; set; }

    public bool HideGoodsStock { get; set; }

    public bool HideGoodsVirtualSalesCount { get; set; }

    public bool IsApproved { get; set; }

    public bool IsBestGoods { get; set; }

    public bool IsDel { get; set; }

    public bool IsForbidSale { get; set; }

    public bool IsFreeShipping { get; set; }

    public bool IsHomeShow { get; set; }

    public bool IsMarketable { get; set; }

    public bool IsNew { get; set; }

    public bool IsVirtual { get; set; }

    /// <summary>
    /// Quantity, SaleNums and VirtualSaleNums are separate integers, and nothing here ties one to
    /// another.
    /// </summary>
    public int Quantity { get; set; }

    public decimal RealPrice { get; set; }

    public int SaleNums { get; set; }

    public int VirtualSaleNums { get; set; }

    public int Score { get; set; }

    public Guid ShopId { get; set; }
}
