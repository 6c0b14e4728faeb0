namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// A gift goods' Goods.Type as the gift list shows it.
/// </summary>
public enum GoodsGiftType
{
}
