/*
 * Serves shopper-facing goods reads. It covers paged SKU lists, a goods' detail, lookups by SKU,
 * SKU reviews, and the promotion lists tied to a goods, a SKU or a marketing id. Every method only
 * reads and returns DTOs.
 */
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Goods.Public.Dto.Request;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// The shop's goods for shoppers, signed in or not: lists, details, reviews, and the promotions of SKUs.
/// </summary>
public interface IShopGoodsPublicAppService : IApplicationService
{
    Task<PagedResultDto<GoodSkuPageResponseDto>> GetGoodSkuPageAsync(GoodSkuPageRequestDto input);

    /// <summary>
    /// Takes the goods id plus a request DTO that shapes the detail returned.
    /// </summary>
    Task<GoodsDetailDto> GetAsync(Guid id, ShopGoodsDetailRequestDto input);

    Task<ShopGoodsBySKUResponseDto> GetShopGoodsBySKUAsync(ShopGoodsBySKURequestDto input);

    /// <summary>
    /// Looks the goods up by a SKU code string instead of an id, and returns the same detail shape
    /// as GetAsync.
    /// </summary>
    Task<GoodsDetailDto> GetGoodsInfoBySkuCode(string code);

    Task<ShopGoodsSkuReviewsPageResponseDto> ShopGoodsSkuReviewsPageAsync(ShopGoodsSkuReviewsPageRequestDto input);

    Task<PagedResultDto<GoodSkuPageResponseDto>> PageAsync(GoodSkuPageRequestDto input);

    Task<List<MarketingInfoDto>> GetMarketingInfoListBySKUAsync(ShopGoodsBySKURequestDto input);

    /// <summary>
    /// marketingId is nullable, so callers may leave it out.
    /// </summary>
    Task<List<MarketingInfoDto>> GetMarketingInfoByMarketingIdAsync(Guid id, Guid? marketingId);

    Task<List<MarketingInfoDto>> GetMarketingGoodsListAsync(Guid id, Guid? marketingId);

    Task<ShopGoodsBySKUResponseDto> ShopGoodsBySKUAsync(ShopGoodsBySKURequestDto input);
}
