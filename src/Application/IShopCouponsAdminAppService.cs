/*
 * Declares the admin coupon service: paged listing, read by id, create, full update, delete and a
 * separate status change.
 */
using QuaviNia.XTime.Shop.Coupon.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Application;

/// <summary>
/// The coupons, for signed-in admins.
/// </summary>
public interface IShopCouponsAdminAppService : IApplicationService
{
    /// <summary>
    /// The page comes back as ABP's PagedResultDto, carrying the total count beside the items.
    /// </summary>
    Task<PagedResultDto<GetShopCouponsPageResponseDto>> GetShopCouponsPageAsync(GetShopCouponsPageRequestDto input);

    Task<CreateShopCouponsResponseDto> CreateShopCouponsAsync(CreateShopCouponsRequestDto input);

    Task UpdateShopCouponsAsync(Guid id, UpdateShopCouponsRequestDto input);

    Task DeleteShopCouponsAsync(Guid id);

    Task<GetShopCouponsResponseDto> GetShopCouponsAsync(Guid id);

    Task UpdateShopCouponsStatusAsync(Guid id, UpdateShopCouponsStatusRequestDto input);
}
