/*
 * A supplier's name, contact mobile, province, city and county ids, and street address; the
 * audited base adds creation, change and soft-delete tracking.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Supplier;

/// <summary>
/// Who supplies a goods.
/// </summary>
public class Supplier : FullAuditedAggregateRoot<Guid>
{

    public string Name { get; set; }

    public string UserMobile { get; set; }

    public int ProvinceId { get; set; }

    public int CityId { get; set; }

    public int CountyId { get; set; }

    public string Address { get; set; }
}
