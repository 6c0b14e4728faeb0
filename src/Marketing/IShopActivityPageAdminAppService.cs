/*
 * Declares two ABP application service contracts for activity landing pages: the admin one lists,
 * creates, updates, deletes, reads, changes the status of and copies pages, while the public one
 * only reads a page by id.
 */
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Activity landing pages, for signed-in admins.
/// </summary>
public interface IShopActivityPageAdminAppService : IApplicationService
{
    Task<PagedResultDto<GetShopActivityPageResponseDto>> GetShopActivityPageAsync(GetShopActivityPageRequestDto input);

    Task<CreateShopActivityPageResponseDto> CreateShopActivityPageAsync(CreateShopActivityPageRequestDto input);

    /// <summary>
    /// The page to change is named by id, apart from the request body, as for the status change.
    /// </summary>
    Task<UpdateShopActivityPageResponseDto> UpdateShopActivityPageAsync(Guid id, UpdateShopActivityPageRequestDto input);

    Task<DeleteShopActivityPageResponseDto> DeleteShopActivityPageAsync(Guid id);

    Task<GetShopActivityPageInfoResponseDto> GetShopActivityPageInfoAsync(Guid id);

    Task<UpdateShopActivityPageStatusResponseDto> UpdateShopActivityPageStatusAsync(Guid id, UpdateShopActivityPageStatusRequestDto input);

    Task<CopyShopActivityPageResponseDto> CopyShopActivityPageAsync(Guid id);
}

/// <summary>
/// An activity landing page for anyone, in the tenant the request's __tenant header names.
/// </summary>
public interface IShopActivityPagePublicAppService : IApplicationService
{
    /// <summary>
    /// Returns the same response type as the admin read.
    /// </summary>
    Task<GetShopActivityPageInfoResponseDto> GetShopActivityPageInfoAsync(Guid id);
}
