namespace QuaviNia.XTime.Shop.Localization;

/// <summary>
/// The localization resource of the shop's texts.
/// </summary>
public class ShopResource
{
}
