/*
 * Builds one lottery prize for a game in memory, copying every argument straight onto it; the
 * caller saves it.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes lottery prizes; the caller saves them through IProbabilityGamePrizesRepository.
/// </summary>
public class ProbabilityGamePrizesManager : DomainService
{
    /// <summary>
    /// Count, UsedCount and RemainderCount are stored as passed and not checked against each other,
    /// so the caller must keep them consistent. Rate and Sort are not range-checked.
    /// </summary>
    public Task<ProbabilityGamePrizes> CreateAsync(string siteCode, Guid gameId, string name, string thumb, PrizeType type, Guid? relateId,
        string relatedName, int pointCount, decimal capital, int count, int usedCount, int remainderCount, decimal rate, int sort) =>
        Task.FromResult(new ProbabilityGamePrizes
        {
            SiteCode = siteCode,
            GameId = gameId,
            Name = name,
            Thumb = thumb,
            Type = type,
            RelateId = relateId,
            RelatedName = relatedName,
            PointCount = pointCount,
            Capital = capital,
            Count = count,
            UsedCount = usedCount,
            RemainderCount = remainderCount,
            Rate = rate,
            Sort = sort
        });
}
