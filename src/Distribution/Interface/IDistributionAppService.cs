using QuaviNia.XTime.Shop.Distribution.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// The signed-in user's own salesperson record: becoming one and reading it (not published remotely).
/// </summary>
public interface IDistributionAppService : IApplicationService
{
    Task<CreateUpdateDistributionGroupsUserResponseDto> CreateAsync(DistributionGroupUserCreateRequestDto input);

    Task<DistributionGroupsUserDto> SelectAsync();
}
