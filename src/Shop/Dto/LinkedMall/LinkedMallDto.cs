using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;

/// <summary>
/// A purchase at the mall for a total order: its lines, the buyer and where it goes.
/// </summary>
public class CreateDistributionOrderRequestDto
{
    public List<GoodSkuInfoDto> GoodSkuInfo { get; set; }

    public string TotalNo { get; set; }

    public Guid? UserId { get; set; }

    public string ProvinceName { get; set; }

    public string CityName { get; set; }

    public string CountyName { get; set; }

    public string UserName { get; set; }

    public string Mobile { get; set; }

    public string Address { get; set; }
}

/// <summary>
/// The delivery address in the form the mall reads it (its JSON keys are these names).
/// </summary>
public class DeliveryAddress
{
    public string divisionCode { get; set; }

    public string townDivisionCode { get; set; }

    public string fullName { get; set; }

    public string mobile { get; set; }

    public string addressDetail { get; set; }
}

/// <summary>
/// Asks the mall which refund reasons and limits a sub-order has.
/// </summary>
public class InitApplyRefund4DistributionRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }
}

/// <summary>
/// A refund applied for at the mall for an after-sale case.
/// </summary>
public class ApplyRefund4DistributionRequestDto
{
    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public AfterSaleType AfterSaleType { get; set; }

    public AfterSaleGoodsStatus AfterSaleGoodsStatus { get; set; }

    public long ReasonTextId { get; set; }

    public List<string> Images { get; set; }

    public string Message { get; set; }

    public int SkuCount { get; set; }

    public decimal CostPrice { get; set; }

    public Guid? AfterSaleOrderId { get; set; }
}

public class CancelRefund4DistributionRequestDto
{
    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public long? DisputeId { get; set; }
}

/// <summary>
/// The parcel goods are sent back to the mall in.
/// </summary>
public class SubmitReturnGoodLogistics4DistributionRequestDto
{
    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public long? DisputeId { get; set; }

    public Guid LogisticsId { get; set; }

    public string LogisticsNo { get; set; }
}

/// <summary>
/// Which mall orders to list: by trade id or by main order ids, optionally by state.
/// </summary>
public class QueryOrderList4DistributionRequestDto : PagedRequestDto
{
    public string DistributionTradeId { get; set; }

    public List<string> OrderList { get; set; }

    public string OrderStatus { get; set; }

    public string LogisticsStatus { get; set; }
}
