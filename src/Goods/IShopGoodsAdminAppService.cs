/*
 * Exposes admin operations on goods. The four write calls, create, update, stock adjustment and
 * recommend flag, all return GoodsCreateUpdateResponseDto. The three paged queries return
 * PagedResultDto of goods, gift goods or SKUs.
 */
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// The goods of a site's channel, for signed-in admins.
/// </summary>
public interface IShopGoodsAdminAppService : IApplicationService
{
    Task<GoodsCreateUpdateResponseDto> CreateGoodsAsync(GoodsCreateRequestDto input);

    Task<GoodsCreateUpdateResponseDto> UpdateGoodsAsync(Guid id, GoodsUpdateRequestDto input);

    /// <summary>
    /// Shares the create and update response type, so callers read Result and the changed SKUs the
    /// same way for every write.
    /// </summary>
    Task<GoodsCreateUpdateResponseDto> StockAdjustmentAsync(Guid id, GoodsStockAdjustmentRequestDto input);

    /// <summary>
    /// Changes only the recommend flag for the goods named by id.
    /// </summary>
    Task<GoodsCreateUpdateResponseDto> UpdateIsRecommendGoodsAsync(Guid id, GoodsIsRecommendRequestDto input);

    Task<PagedResultDto<GoodsGiftPageResponseDto>> GetGiftPage(GoodsGiftPageRequestDto input);

    Task<PagedResultDto<GoodsPageResponseDto>> GetListByPageAsync(GoodsPageRequestDto input);

    Task<PagedResultDto<GoodsSkuPageResponseDto>> GetGoodsSkuPageResultAsync(GoodsSkuPageRequestDto input);
}
