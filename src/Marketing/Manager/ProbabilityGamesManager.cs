/*
 * Creates and edits lottery games in memory. CreateAsync fixes the site and the starting status,
 * then passes the editable fields to UpdateAsync, so creating and editing write the same set of
 * fields. After that, the status changes only through UpdateStatusAsync. The caller saves the
 * game.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes lottery games; the caller saves them through IProbabilityGamesRepository. The callers pass fixed
/// values in the slots named unknownN, whose meaning the code does not show; they are not kept.
/// </summary>
public class ProbabilityGamesManager : DomainService
{
    public async Task<ProbabilityGames> CreateAsync(string siteCode, string name, string code, int type, int deductionPointCount, string unknown6,
        string synopsis, DateTime startDate, DateTime endDate, ProbabilityGamesJoinType joinType, int unknown11, int joinLimitTime, int totalJoinLimitTime,
        int unknown14, int unknown15, string config, int unknown17, int winCount, string rules, string shareTitle, string shareDescription,
        string thumbImg, Status status)
    {
        // SiteCode and Status are set only here; UpdateAsync leaves both alone.
        var games = new ProbabilityGames { SiteCode = siteCode, Status = status };
        // unknown6, unknown14, unknown15 and unknown17 stop at this call and are not passed on.
        await UpdateAsync(games, name, code, type, deductionPointCount, synopsis, startDate, endDate, joinType, unknown11, joinLimitTime,
            totalJoinLimitTime, config, winCount, rules, shareTitle, shareDescription, thumbImg);
        return games;
    }

    /// <summary>
    /// unknown11 is accepted but never assigned. The join limits and the win count are stored as
    /// given, with no check relating JoinLimitTime to TotalJoinLimitTime.
    /// </summary>
    public Task UpdateAsync(ProbabilityGames games, string name, string code, int type, int deductionPointCount, string synopsis, DateTime startDate,
        DateTime endDate, ProbabilityGamesJoinType joinType, int unknown11, int joinLimitTime, int totalJoinLimitTime, string config, int winCount,
        string rules, string shareTitle, string shareDescription, string thumbImg)
    {
        games.Name = name;
        games.Code = code;
        games.Type = type;
        games.DeductionPointCount = deductionPointCount;
        games.Synopsis = synopsis;
        // StartDate and EndDate are not compared, so an end before the start is stored as given.
        games.StartDate = startDate;
        games.EndDate = endDate;
        games.JoinType = joinType;
        games.JoinLimitTime = joinLimitTime;
        games.TotalJoinLimitTime = totalJoinLimitTime;
        games.Config = config;
        games.WinCount = winCount;
        games.Rules = rules;
        games.ShareTitle = shareTitle;
        games.ShareDescription = shareDescription;
        games.ThumbImg = thumbImg;
        return Task.CompletedTask;
    }

    public Task UpdateStatusAsync(ProbabilityGames games, Status status)
    {
        games.Status = status;
        return Task.CompletedTask;
    }
}
