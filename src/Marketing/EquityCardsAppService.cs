using Microsoft.AspNetCore.Authorization;
using QuaviNia.XTime.Shop.Marketing.Dto.Home;
using QuaviNia.XTime.Shop.Marketing.Interface;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// Reads a card for the app side, by id or, without one, by its code, through the admin's cached read.
/// </summary>
[Authorize]
public class EquityCardsAppService : ApplicationService, IEquityCardsAppService
{
    private readonly IEquityCardsRepository _equityCardsRepository;
    private readonly IEquityCardAdminAppService _equityCardAdminAppService;

    public EquityCardsAppService(IEquityCardsRepository equityCardsRepository, IEquityCardAdminAppService equityCardAdminAppService)
    {
        _equityCardsRepository = equityCardsRepository;
        _equityCardAdminAppService = equityCardAdminAppService;
    }

    /// <summary>The card, or an empty one for an unknown id or code.</summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardsDto> SelectFunctionAsync(Guid id, string code)
    {
        if (id == Guid.Empty && !string.IsNullOrEmpty(code))
        {
            id = (await _equityCardsRepository.FindAsync(x => x.Code == code).ConfigureAwait(false))?.Id ?? Guid.Empty;
        }

        return await _equityCardAdminAppService.SelectFunctionAdminAsync(id).ConfigureAwait(false);
    }
}
