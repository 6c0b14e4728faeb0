/*
 * Builds one record of a user's lottery play in memory from values the caller has already worked
 * out, such as the points deducted and awarded, the prize and its receive status. The caller saves
 * it.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes lottery plays; the caller saves them through IProbabilityGameRecordsRepository.
/// </summary>
public class ProbabilityGameRecordsManager : DomainService
{
    /// <summary>
    /// Nothing is derived here: createDate comes from the caller instead of the clock, and isWin is
    /// stored without reference to the prize fields.
    /// </summary>
    public Task<ProbabilityGameRecords> CreateAsync(string siteCode, Guid gameId, Guid userId, string userName, int deductPointCount,
        int rewardPointCount, decimal capital, bool isWin, Guid prizeId, string prizeName, string remark, Guid? relateId, string relatedName,
        PrizeType prizeType, PrizeReceiveStatus prizeReceiveStatus, DateTime createDate) =>
        Task.FromResult(new ProbabilityGameRecords
        {
            SiteCode = siteCode,
            GameId = gameId,
            UserId = userId,
            UserName = userName,
            DeductPointCount = deductPointCount,
            RewardPointCount = rewardPointCount,
            Capital = capital,
            IsWin = isWin,
            PrizeId = prizeId,
            PrizeName = prizeName,
            Remark = remark,
            RelateId = relateId,
            RelatedName = relatedName,
            PrizeType = prizeType,
            PrizeReceiveStatus = prizeReceiveStatus,
            CreateDate = createDate
        });
}
