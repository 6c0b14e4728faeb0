/*
 * Declares the service for invitation links: creating them, reading one user's links, and paging
 * over all of them.
 */
using QuaviNia.XTime.Shop.Distribution.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// Invitation links between users and their inviters (not published remotely).
/// </summary>
public interface IDistributionUserRelationshipAppService : IApplicationService
{
    Task<DistributionUserRelationshipCreateResponseDto> CreateFunctionAsync(DistributionUserRelationshipCreateRequestDto input);

    /// <summary>
    /// Takes a user id and returns every link for it as a plain list, not a page.
    /// </summary>
    Task<List<DistributionUserRelationshipDto>> SelectUserRelationshipFunctionAdminAsync(Guid userId);

    Task<PagedResultDto<DistributionUserRelationshipPageResponseDto>> GetPageAsync(DistributionUserRelationshipPageRequestDto input);

    Task<DistributionUserRelationshipCreateResponseDto> CreateUserRelationshipAsync(CreateUserRelationshipRequestDto input);
}
