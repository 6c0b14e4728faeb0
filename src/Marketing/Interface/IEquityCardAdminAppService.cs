/*
 * Declares the admin's card calls: create, update, page, detail, delete and status change.
 * GetAdminAsync returns EquityCardCacheItems, the cached shape with the site's name, while
 * SelectFunctionAdminAsync returns EquityCardsDto. The status change names the card inside its
 * request body, unlike delete, which takes the id alone.
 */
using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Home;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// The admin's management of equity cards (not published remotely).
/// </summary>
public interface IEquityCardAdminAppService : IApplicationService
{
    Task<EquityCardsCreateResponseDto> CreateFunctionAdminAsync(EquityCardsCreateRequestDto input);

    Task<EquityCardsUpdateResponseDto> UpdateFunctionAdminAsync(Guid id, EquityCardsUpdateRequestDto input);

    Task<PagedResultDto<EquityCardsPageResponseDto>> GetPageFunctionAdminAsync(EquityCardsPageRequestDto input);

    Task<EquityCardsDto> SelectFunctionAdminAsync(Guid id);

    Task<EquityCardCacheItems> GetAdminAsync(Guid id);

    Task<EquityCardsDeleteResponseDto> DeleteFunctionAdminAsync(Guid equityCardId);

    Task<EquityCardsUpdateStatusResponseDto> UpdateEquityCardStatusFunctionAdminAsync(EquityCardsUpdateStatusRequestDto input);
}
