/*
 * Declares the shopper-facing reads: a whole list of promotions, one promotion's goods by id in
 * the goods module's SKU shape, and a page and detail of group buys. Nothing here writes.
 */
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The shop's promotions and group buys for shoppers, signed in or not.
/// </summary>
public interface IShopMarketingPublicAppService : IApplicationService
{
    Task<List<GetShopMarketingListResponseDto>> GetShopMarketingListAsync(GetShopMarketingListRequestDto input);

    Task<ShopGoodsBySKUResponseDto> GetShopMarketingGoodsAsync(Guid id);

    Task<PagedResultDto<GetShopMarketingGroupBuyPageResponseDto>> GetShopMarketingGroupBuyPageAsync(GetShopMarketingGroupBuyPageRequestDto input);

    Task<GetShopMarketingGroupBuyResponseDto> GetShopMarketingGroupBuyAsync(Guid id);
}
