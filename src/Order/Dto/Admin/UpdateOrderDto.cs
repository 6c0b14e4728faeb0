using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// The state the admin moves an order to: Cancel (unpaid orders), or Finish with the parcels it was shipped in.
/// </summary>
public class UpdateOrderStatusRequestDto
{
    public OrderStatus OrderStatus { get; set; }

    public List<OrderLogisticsRequestDto> OrderLogistics { get; set; }
}

/// <summary>
/// A parcel: the courier (a logistics company) and its tracking number.
/// </summary>
public class OrderLogisticsRequestDto
{
    public Guid? LogisticsId { get; set; }

    public string LogisticsNo { get; set; }
}

/// <summary>
/// The admin's note on an order.
/// </summary>
public class UpdateOrderRemarkRequestDto
{
    public string Remark { get; set; }
}

/// <summary>
/// The new amount an unpaid order is to be paid with.
/// </summary>
public class UpdateOrderPriceRequestDto
{
    public decimal TotalPayMoney { get; set; }
}

/// <summary>
/// The new delivery address of an order.
/// </summary>
public class UpdateOrderAddressRequestDto
{
    public string UserName { get; set; }

    public string Mobile { get; set; }

    public int ProvinceId { get; set; }

    public string ProvinceName { get; set; }

    public int CityId { get; set; }

    public string CityName { get; set; }

    public int CountyId { get; set; }

    public string CountyName { get; set; }

    public string Address { get; set; }
}

/// <summary>
/// Whether a change to an order was made.
/// </summary>
public class OrderCreateUpdateResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A change of a promotion's stock of a SKU by a count.
/// </summary>
public class MarketingGoodsStockAdjustmentDto
{
    public Guid MarketingId { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }

    public int SkuCount { get; set; }
}
