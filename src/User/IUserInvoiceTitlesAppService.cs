/*
 * The signed-in user's invoice titles: paging them, fetching one by id, creating, updating and
 * deleting one, and setting one's default flag. Each operation has its own response DTO, and every
 * operation other than paging and creation identifies the title by its id.
 */
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The signed-in user's invoice titles.
/// </summary>
public interface IUserInvoiceTitlesAppService : IApplicationService
{
    Task<PagedResultDto<UserInvoiceTitlesPageResponseDto>> UserInvoiceTitlesPageAsync(UserInvoiceTitlesPageRequestDto input);

    Task<UserInvoiceTitlesResponseDto> UserInvoiceTitleAsync(Guid id);

    Task<CreateUserInvoiceTitleResponseDto> CreateUserInvoiceTitleAsync(CreateUserInvoiceTitleRequestDto input);

    Task<UpdateUserInvoiceTitleResponseDto> UpdateUserInvoiceTitleAsync(Guid id, UpdateUserInvoiceTitleRequestDto input);

    Task<DeleteUserInvoiceTitleResponseDto> DeleteUserInvoiceTitleAsync(Guid id);

    Task<UserInvoiceTitleIsDefaultResponseDto> UserInvoiceTitleIsDefaultAsync(Guid id, UserInvoiceTitleIsDefaultRequestDto input);
}
