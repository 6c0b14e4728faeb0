using QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// The signed-in user's favourite SKUs.
/// </summary>
public interface IShopGoodsCollectAppService : IApplicationService
{
    /// <summary>
    /// Takes only the SKU id; the user is the signed-in one rather than a parameter.
    /// </summary>
    Task<ShopGoodsCollectResponseDto> ShopGoodsCollectAsync(Guid SkuId);

    Task<PagedResultDto<ShopGoodsCollectPageResponseDto>> ShopGoodsCollectPageAsync(ShopGoodsCollectPageRequestDto input);

    Task<DeleteShopGoodsCollectResponseDto> DeleteShopGoodsCollectAsync(Guid id);

    /// <summary>
    /// Takes a SKU id, like the add call, and reports whether it is already a favourite.
    /// </summary>
    Task<CheckShopGoodsCollectResponseDto> CheckShopGoodsCollectAsync(Guid SkuId);
}
