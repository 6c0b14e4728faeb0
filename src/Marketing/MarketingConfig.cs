using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A promotion config template of an app: a type, a title and its Config JSON; promotions name it by ConfigId.
/// </summary>
public class MarketingConfig : FullAuditedAggregateRoot<Guid>
{
    public Guid AppId { get; set; }

    public ShopMarketingType Type { get; set; }

    public string Title { get; set; }

    public Status Status { get; set; }

    public string Config { get; set; }
}
