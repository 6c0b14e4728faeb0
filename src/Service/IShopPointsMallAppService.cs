using QuaviNia.XTime.Shop.Shop.Dto.PointsMall;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// The points mall for signed-in shoppers: the goods of live activities, and one of them.
/// </summary>
public interface IShopPointsMallAppService : IApplicationService
{
    Task<PagedResultDto<GetPointsMallGoodsPageResponseDto>> GetPointsMallGoodsPageAsync(GetPointsMallGoodsPageRequestDto input);

    Task<GetPointsMallGoodsResponseDto> GetPointsMallGoodsAsync(GetPointsMallGoodsRequestDto input);
}
