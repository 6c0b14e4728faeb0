/*
 * Builds card exchange entries and changes them in parts, using the card and user repositories
 * only to copy display names. CreateAsync sets the keys, status and timestamp, then runs the
 * setters in turn, so a new entry and a later edit fill fields the same way. Names are copied as
 * they are at the time of the call.
 */
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes card exchange entries, with the card's and the inviter's names; the caller saves.
/// </summary>
public class EquityCardExchangeManager : DomainService
{
    private readonly IEquityCardsRepository _equityCardsRepository;
    private readonly IUsersRepository _usersRepository;

    public EquityCardExchangeManager(IEquityCardsRepository equityCardsRepository, IUsersRepository usersRepository)
    {
        _equityCardsRepository = equityCardsRepository;
        _usersRepository = usersRepository;
    }

    public async Task<EquityCardExchange> CreateAsync(string siteCode, string mobile, string userName, Guid userId, Guid equityCardId, Guid? inviterId,
        EquityCardExchangeStatus status, DateTime buyDate, decimal payAmount, Guid recordId)
    {
        // CreateTime takes the server's local clock through DateTime.Now, not UTC.
        var exchange = new EquityCardExchange { SiteCode = siteCode, UserId = userId, Status = status, RecordId = recordId, CreateTime = DateTime.Now };
        await SetMobile(exchange, mobile).ConfigureAwait(false);
        await SetEquityCard(exchange, equityCardId).ConfigureAwait(false);
        await SetInviterInfo(exchange, inviterId).ConfigureAwait(false);
        await SetExchangeInfo(exchange, userName, buyDate, payAmount).ConfigureAwait(false);
        return exchange;
    }

    public Task SetMobile(EquityCardExchange exchange, string mobile)
    {
        exchange.Mobile = mobile;
        return Task.CompletedTask;
    }

    public async Task SetEquityCard(EquityCardExchange exchange, Guid equityCardId)
    {
        exchange.EquityCardId = equityCardId;
        // A missing card leaves EquityCardName null instead of throwing; the id is still kept.
        exchange.EquityCardName = (await _equityCardsRepository.FindAsync(equityCardId).ConfigureAwait(false))?.Name;
    }

    public async Task SetInviterInfo(EquityCardExchange exchange, Guid? inviterId)
    {
        exchange.InviterId = inviterId;
        // A null inviter skips the lookup, and an unknown inviter id also gives a null name.
        exchange.InviterName = inviterId == null ? null : (await _usersRepository.FindAsync(x => x.Id == inviterId).ConfigureAwait(false))?.Name;
    }

    /// <summary>
    /// Sets user name, buy date and amount together, with no checks on the amount.
    /// </summary>
    public Task SetExchangeInfo(EquityCardExchange exchange, string userName, DateTime buyDate, decimal payAmount)
    {
        exchange.UserName = userName;
        exchange.BuyDate = buyDate;
        exchange.PayAmount = payAmount;
        return Task.CompletedTask;
    }
}
