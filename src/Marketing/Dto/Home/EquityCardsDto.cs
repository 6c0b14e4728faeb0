using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Home;

/// <summary>
/// A card with its site's name and its Config (extra information and distribution shares).
/// </summary>
public class EquityCardsDto : EquityCardCacheItems
{
    public EquityCardConfigDto Config { get; set; }
}
