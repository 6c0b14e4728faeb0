/*
 * Declares admin calls on promotions and on their config templates: paging, detail, create,
 * update, status change, data by id and a page of goods SKUs. Promotion writes all answer with
 * ShopMarketingCreateUpdateResponseDto, and template writes with
 * ShopMarketingConfigCreateUpdateResponseDto. Templates can be added, updated, paged and read, but
 * this interface has no delete or status call for them.
 */
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Promotions and their config templates, for signed-in admins.
/// </summary>
public interface IShopMarketingAdminAppService : IApplicationService
{
    Task<PagedResultDto<ShopMarketingPageResponseDto>> GetMarketingPageFunctionAsync(ShopMarketingPageRequestDto input);

    Task<ShopMarketingDetailDto> GetMarketingDetailFunctionAsync(Guid id);

    Task<ShopMarketingCreateUpdateResponseDto> AddMarketingFunctionAsync(ShopMarketingCreateDto input);

    Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingFunctionAsync(Guid id, ShopMarketingUpdateDto input);

    /// <summary>
    /// Same input and output as AddMarketingFunctionAsync; the signature alone doesn't tell them
    /// apart.
    /// </summary>
    Task<ShopMarketingCreateUpdateResponseDto> CreateAsync(ShopMarketingCreateDto input);

    /// <summary>
    /// Same input and output as UpdateMarketingFunctionAsync.
    /// </summary>
    Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingAsync(Guid id, ShopMarketingUpdateDto input);

    Task<ShopMarketingCreateUpdateResponseDto> UpdateMarketingStatusFunctionAsync(Guid id, ShopMarketingStatusUpdateDto input);

    Task<GetMarketingDataResponseDto> GetMarketingDataAsync(Guid id);

    Task<PagedResultDto<MarketingGoodsSkuPageResponseDto>> MarketingGoodsAsync(MarketingGoodsPageRequestDto input);

    Task<ShopMarketingConfigCreateUpdateResponseDto> AddMarketingConfigFunctionAsync(ShopMarketingConfigCreateDto input);

    Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateMarketingConfigFunctionAsync(Guid id, ShopMarketingConfigUpdateDto input);

    Task<PagedResultDto<ShopMarketingConfigPageResponseDto>> GetMarketingConfigPageFunctionAsync(ShopMarketingConfigPageRequestDto input);

    Task<ShopMarketingConfigDetailDto> GetMarketingConfigDetailFunctionAsync(Guid id);
}
