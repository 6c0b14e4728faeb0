using QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// Daily sign-in for signed-in shoppers: sign, see the status and the month, supplement a missed day.
/// </summary>
public interface IShopSignInAppService : IApplicationService
{
    Task<List<ShopSignInResponseDto>> ShopSignInAsync(ShopSignInRequestDto input);

    Task<GetSignInfoResponseDto> GetSignInfoAsync();

    Task<List<GetMonthSignInResponseDto>> GetMonthSignInAsync(GetMonthSignInRequestDto input);

    Task<SupplementSignInResponseDto> SupplementSignInAsync(SupplementSignInRequestDto input);
}
