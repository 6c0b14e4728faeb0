/*
 * The signed-in user's points: a paged points history wrapped in ResponseData, and the current
 * points summary, which takes no arguments.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The signed-in user's points.
/// </summary>
public interface IUserPointsAppService : IApplicationService
{
    Task<ResponseData<PagedResultDto<GetUserPointResponseDto>>> GetUserPointPageAsync(GetUserPointRequestDto input);

    Task<ResponseData<UserPointsResponseDto>> GetUserPointAsync();
}
