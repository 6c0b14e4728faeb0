using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Marketing.CacheItems;

/// <summary>
/// A user's invite code as kept in the distributed cache.
/// </summary>
[Serializable]
public class DistributionUserCodesCacheItems
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
