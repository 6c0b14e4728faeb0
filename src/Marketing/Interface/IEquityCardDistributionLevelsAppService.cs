using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Reading a card distributor level by Id or by name (not published remotely).
/// </summary>
public interface IEquityCardDistributionLevelsAppService : IApplicationService
{
    Task<EquityCardDistributionLevelDto> GetByIdAsync(Guid id);

    Task<EquityCardDistributionLevelDto> GetByNameAsync(string name);
}
