/*
 * Admin contract for points-mall activities, covering their life from paging and creating to edits
 * and status changes, plus a separate data view for one activity. Marking it IApplicationService
 * lets ABP treat it as an application service.
 */
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// Points-mall activities, for signed-in admins.
/// </summary>
public interface IShopPointsMallActivityAdminAppService : IApplicationService
{
    /// <summary>
    /// Returns one page together with the total count, both carried by ABP's PagedResultDto.
    /// </summary>
    Task<PagedResultDto<GetShopPointsMallActivityPageResponseDto>> GetShopPointsMallActivityPageAsync(GetShopPointsMallActivityPageRequestDto input);

    Task<CreateShopPointsMallActivityResponseDto> CreateShopPointsMallActivityAsync(CreateShopPointsMallActivityRequestDto input);

    /// <summary>
    /// The activity to change is picked by the id passed beside the request, not by a field inside
    /// it.
    /// </summary>
    Task<UpdateShopPointsMallActivityResponseDto> UpdateShopPointsMallActivityAsync(Guid id, UpdateShopPointsMallActivityRequestDto input);

    Task<GetShopPointsMallActivityResponseDto> GetShopPointsMallActivityAsync(Guid id);

    Task<UpdateShopPointsMallActivityStatusResponseDto> UpdateShopPointsMallActivityStatusAsync(Guid id, UpdateShopPointsMallActivityStatusRequestDto input);

    Task<GetShopPointsMallActivityDataResponseDto> GetShopPointsMallActivityDataAsync(Guid id);
}
