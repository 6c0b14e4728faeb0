using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Reading the card distributor level a user has reached (not published remotely).
/// </summary>
public interface IEquityCardDistributionUserLevelsAppService : IApplicationService
{
    Task<EquityCardDistributionUserLevelsDto> GetByUserIdAsync(Guid userId);
}
