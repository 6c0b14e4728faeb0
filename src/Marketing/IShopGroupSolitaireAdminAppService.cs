/*
 * Declares the admin's read-and-switch calls on group solitaires: a page, a single read, a status
 * change by id alone, and a page of their orders. The AdminDto alias keeps these types apart from
 * the ShopDto classes of the same names.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using AdminDto = QuaviNia.XTime.Shop.Marketing.Dto.Admin;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// The site's group solitaires, for signed-in admins.
/// </summary>
public interface IShopGroupSolitaireAdminAppService : IApplicationService
{
    Task<PagedResultDto<AdminDto.GetShopGroupSolitairePageResponseDto>> GetShopGroupSolitairePageAsync(AdminDto.GetShopGroupSolitairePageRequestDto input);

    Task<AdminDto.UpdateShopGroupSolitaireStatusResponseDto> UpdateShopGroupSolitaireStatusAsync(Guid id);

    Task<AdminDto.GetShopGroupSolitaireResponseDto> GetShopGroupSolitaireAsync(Guid id);

    Task<PagedResultDto<AdminDto.GetShopGroupSolitaireOrdersPageResponseDto>> GetShopGroupSolitaireOrdersAsync(AdminDto.GetShopGroupSolitaireOrdersPageRequestDto input);
}
