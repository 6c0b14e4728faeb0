/*
 * Declares the player's read-only calls: one game by id, a page of user draw records and a page of
 * games in progress. It has no writes; games are set up through IProbabilityGamesAdminAppService.
 */
using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Lottery games for the signed-in player (not published remotely).
/// </summary>
public interface IProbabilityGamesAppService : IApplicationService
{
    Task<GetProbabilityGamesResponseDto> GetProbabilityGamesAsync(Guid id);

    Task<PagedResultDto<GetProbabilityGamesUserRecordsResponseDto>> GetProbabilityGamesUserRecordsAsync(GetProbabilityGamesUserRecordsRequestDto input);

    Task<PagedResultDto<GetInProgressProbabilityGamesResponseDto>> GetInProgressProbabilityGamesAsync(GetInProgressProbabilityGamesRequestDto input);
}
