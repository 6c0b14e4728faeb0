using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// Where an order is delivered, copied from the buyer's address when the order is made.
/// </summary>
public class OrderAddresses : FullAuditedAggregateRoot<Guid>
{
    public Guid OrderId { get; set; }

    /// <summary>Normal for the delivery address.</summary>
    public SaleStatus SaleStatus { get; set; }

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
