using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;

/// <summary>
/// A card holder's invite code as kept in the distributed cache.
/// </summary>
[Serializable]
public class EquityCardDistributionUserCodesCacheItems
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
