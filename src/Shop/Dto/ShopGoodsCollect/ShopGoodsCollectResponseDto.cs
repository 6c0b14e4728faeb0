namespace QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;

/// <summary>
/// Result is true when the SKU was added to the favourites.
/// </summary>
public class ShopGoodsCollectResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// Result is true when the favourite was deleted.
/// </summary>
public class DeleteShopGoodsCollectResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// The favourite's id when the SKU is one of the user's favourites, else none.
/// </summary>
public class CheckShopGoodsCollectResponseDto
{
    public Guid? Id { get; set; }
}
