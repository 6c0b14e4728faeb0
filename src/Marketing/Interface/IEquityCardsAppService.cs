using QuaviNia.XTime.Shop.Marketing.Dto.Home;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Reading a card, by Id or by code.
/// </summary>
public interface IEquityCardsAppService : IApplicationService
{
    Task<EquityCardsDto> SelectFunctionAsync(Guid id, string code);
}
