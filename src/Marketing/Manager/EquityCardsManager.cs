/*
 * Assembles a new equity card in memory. Code, site and icon go in directly, and every other field
 * passes through the card's own setter methods, so whatever rules those setters enforce apply here
 * too. The card is not saved.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes equity cards; the caller saves.
/// </summary>
public class EquityCardsManager : DomainService
{
    public Task<EquityCards> CreateAsync(string siteCode, string name, string code, string synopsis, string backGroundColor, string backGroundImage,
        int backGroundType, int validityType, int timeUnit, int validityCount, DateTime? validityStartTime, DateTime? validityEndTime,
        string serviceMobile, string config, bool isCanShared, string agreement, int status, int stock, int getType, decimal price,
        int totalPayCount, decimal totalPayMoney, int totalPoints, int limitCount, string targetUrl, bool isDistribution, int sort, string ico)
    {
        // SiteCode, Code and ICO are not routed through any setter and are taken exactly as
        // passed.
        var card = new EquityCards { SiteCode = siteCode, Code = code, ICO = ico };
        card.SetName(name);
        card.SetSynopsis(synopsis);
        card.SetBackGround(backGroundType, backGroundColor, backGroundImage);
        card.SetValidityType(validityType, timeUnit, validityCount, validityStartTime, validityEndTime);
        card.SetServiceMobile(serviceMobile);
        card.SetConfig(config);
        card.SetIsCanShared(isCanShared);
        card.SetAgreement(agreement);
        card.SetStatus(status);
        card.SetStock(stock);
        // getType is set together with price, pay count, pay money and points in one setter call,
        // not apart from them.
        card.SetGetType(getType, price, totalPayCount, totalPayMoney, totalPoints);
        card.SetLimitCount(limitCount);
        card.SetTargetUrl(targetUrl);
        card.SetIsDistribution(isDistribution);
        card.SetSort(sort);
        return Task.FromResult(card);
    }
}
