/*
 * Per-user create, read, update, delete and paging of shipping addresses. Every result comes
 * wrapped in ResponseData, and create, update and delete share one response DTO.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The signed-in user's shipping addresses.
/// </summary>
public interface IUserAddressesAppService : IApplicationService
{
    Task<ResponseData<UserAddressesDto>> GetUserAddressesAsync(Guid addressId);

    Task<ResponseData<UserAddressesCreateUpdateResponseDto>> DeleteUserAddressesAsync(Guid addressId);

    /// <summary>
    /// Takes the target id separately from the update fields.
    /// </summary>
    Task<ResponseData<UserAddressesCreateUpdateResponseDto>> UpdateUserAddressesAsync(Guid addressId, UserAddressesUpdateRequestDto input);

    Task<ResponseData<UserAddressesCreateUpdateResponseDto>> CreateUserAddressesAsync(UserAddressesCreateRequestDto input);

    Task<ResponseData<PagedResultDto<UserAddressesPageResponseDto>>> GetUserAddressesPageAsync(UserAddressesPageRequestDto input);
}
