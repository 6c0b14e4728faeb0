/*
 * Builds a user's equity card record in memory and later moves its validity window; only the
 * card's name is read from storage, and the caller persists the record.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes a user's card record (with the card's name) and changes when it is valid; the caller saves.
/// </summary>
public class EquityCardRecordsManager : DomainService
{
    private readonly IEquityCardsRepository _equityCardsRepository;

    public EquityCardRecordsManager(IEquityCardsRepository equityCardsRepository)
    {
        _equityCardsRepository = equityCardsRepository;
    }

    /// <summary>
    /// A card id that FindAsync does not find still yields a record, with a null EquityCardName, so
    /// a bad id is not rejected here; CreateDate takes local server time.
    /// </summary>
    public async Task<EquityCardRecords> CreateAsync(string siteCode, Guid userId, string userName, Guid equityCardId, DateTime validityStartTime,
        DateTime validityEndTime, string config, string remark, string orderNo, string unionId) =>
        new()
        {
            SiteCode = siteCode,
            UserId = userId,
            UserName = userName,
            EquityCardId = equityCardId,
            EquityCardName = (await _equityCardsRepository.FindAsync(equityCardId).ConfigureAwait(false))?.Name,
            ValidityStartTime = validityStartTime,
            ValidityEndTime = validityEndTime,
            Config = config,
            Remark = remark,
            OrderNo = orderNo,
            UnionId = unionId,
            CreateDate = DateTime.Now
        };

    /// <summary>
    /// Both bounds are stored as given, with no check that the start comes before the end.
    /// </summary>
    public Task UpdateValidaTime(EquityCardRecords record, DateTime validityStartTime, DateTime validityEndTime)
    {
        record.ValidityStartTime = validityStartTime;
        record.ValidityEndTime = validityEndTime;
        return Task.CompletedTask;
    }
}
