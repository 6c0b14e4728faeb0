/*
 * Declares the admin side of lottery games: create, update, a paged list, a single read, the
 * prizes of a game and a paged list of draw records. UpdateProbabilityGamesStatusAsync takes only
 * the id, so the new status is decided by the implementation, not the caller. Prizes come back as
 * a whole list, not a page.
 */
using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A site's lottery games, for signed-in admins.
/// </summary>
public interface IProbabilityGamesAdminAppService : IApplicationService
{
    Task<CreateProbabilityGamesResponseDto> CreateProbabilityGamesAsync(CreateProbabilityGamesRequestDto input);

    Task<UpdateProbabilityGamesResponseDto> UpdateProbabilityGamesAsync(Guid id, UpdateProbabilityGamesRequestDto input);

    Task<PagedResultDto<GetProbabilityGamesPageResponseDto>> GetProbabilityGamesPageAsync(GetProbabilityGamesPageRequestDto input);

    Task<GetProbabilityGamesResponseDto> GetProbabilityGamesAsync(Guid id);

    Task<UpdateProbabilityGamesStatusResponseDto> UpdateProbabilityGamesStatusAsync(Guid id);

    Task<List<GamePrizesDto>> GetProbabilityGamePrizesAsync(Guid id);

    Task<PagedResultDto<GetProbabilityGameRecordsPageResponseDto>> GetProbabilityGameRecordsPageAsync(GetProbabilityGameRecordsPageRequestDto input);
}
