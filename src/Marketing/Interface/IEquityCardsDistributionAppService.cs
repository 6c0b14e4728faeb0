using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// A sold card's distribution settlement, and the level an invitee count gives (not published remotely).
/// </summary>
public interface IEquityCardsDistributionAppService : IApplicationService
{
    Task<EquityCardDistributionCapitalCalResponseDto> DistributionCapitalCalAsync(Guid userId, string orderNo, Guid recordId, string siteCode);

    Task<string> GetDistributionLevel(int invitationCount);
}
