using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// Coupons for the signed-in shopper (not published remotely): for a goods, claiming, mine, and usable at checkout.
/// </summary>
public interface IShopCouponsAppService : IApplicationService
{
    Task<List<GetShopCouponsByGoodsSkuResponseDto>> GetShopCouponsByGoodsSkuAsync(GetShopCouponsByGoodsSkuRequestDto input);

    Task ShopCouponsReceiveAsync(ShopCouponsReceiveRequestDto input);

    Task<PagedResultDto<GetUserShopCouponsResponseDto>> GetUserShopCouponsAsync(GetUserShopCouponsRequestDto input);

    Task<List<GetUserCanUseShopCouponsResponseDto>> GetUserCanUseShopCouponsAsync(GetUserCanUseShopCouponsRequestDto input);
}
