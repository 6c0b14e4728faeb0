/*
 * Declares the distributor's relationship calls: a page of invitations, the holder's statistics
 * for one card and a page of them, a page of invited details, a page of friends, the level detail
 * for a card, creating a relationship and listing a user's relationships. GetPageAsync and
 * SelectAsync are overloads picked by request type, so each request DTO must stay a distinct type.
 */
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Card distributors' invitations, statistics and levels (not published remotely).
/// </summary>
public interface IEquityCardDistributionUserRelationshipAppService : IApplicationService
{
    Task<PagedResultDto<DistributionUserRelationshipPageResponseDto>> GetPageAsync(DistributionUserRelationshipPageRequestDto input);

    Task<EquityCardUserStatisticsInfoDto> SelectAsync(Guid equityCardId);

    Task<PagedResultDto<EquityCardUserStatisticsInfoPageResponseDto>> GetPageAsync(EquityCardUserStatisticsInfoPageRequestDto input);

    Task<PagedResultDto<EquityCardDistributionUserRelationshipDetailPageResponseDto>> SelectAsync(EquityCardDistributionUserRelationshipDetailRequestDto input);

    Task<PagedResultDto<EquityCardDistributionUserRelationshipFriendPageResponseDto>> SelectAsync(EquityCardDistributionUserRelationshipFriendRequestDto input);

    Task<EquityCardUserLevelDetailInfoDto> SelectLevelDetailAsync(Guid equityCardId);

    Task<DistributionUserRelationshipCreateResponseDto> CreateAsync(DistributionUserRelationshipCreateRequestDto input);

    Task<List<EquityCardDistributionUserRelationshipDto>> SelectUserRelationshipAsync(Guid userId);
}
