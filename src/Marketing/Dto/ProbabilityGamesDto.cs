using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// A lottery game's look and options, kept as they are given.
/// </summary>
public class ProbabilityGamesConfigDto : Dictionary<string, object>
{
}

/// <summary>
/// A lottery game's rules and prizes. The prizes must include a "thanks for playing" one and a winning one, and
/// their rates must add up to 100; a play limit per period or in all must be set.
/// </summary>
public class UpdateProbabilityGamesRequestDto
{
    public string Name { get; set; }

    public string Code { get; set; }

    public int Type { get; set; }

    public int DeductionPointCount { get; set; }

    public string Synopsis { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public ProbabilityGamesJoinType JoinType { get; set; }

    public int JoinLimitTime { get; set; }

    public int TotalJoinLimitTime { get; set; }

    public ProbabilityGamesConfigDto Config { get; set; }

    public int WinCount { get; set; }

    public string Rules { get; set; }

    public string ShareTitle { get; set; }

    public string ShareDescription { get; set; }

    public string ThumbImg { get; set; }

    public List<ProbabilityGamePrizeRequestDto> ProbabilityGamePrizes { get; set; } = new List<ProbabilityGamePrizeRequestDto>();
}

/// <summary>
/// A new lottery game of a site.
/// </summary>
public class CreateProbabilityGamesRequestDto : UpdateProbabilityGamesRequestDto
{
    public string SiteCode { get; set; }
}

public class ProbabilityGamePrizeRequestDto
{
    public string Name { get; set; }

    public string Thumb { get; set; }

    public PrizeType Type { get; set; }

    public Guid? RelateId { get; set; }

    public string RelatedName { get; set; }

    public int PointCount { get; set; }

    public decimal Capital { get; set; }

    public int Count { get; set; }

    /// <summary>
    /// Percent.
    /// </summary>
    public decimal Rate { get; set; }
}

public class CreateProbabilityGamesResponseDto
{
    public bool Result { get; set; }
}

public class UpdateProbabilityGamesResponseDto
{
    public bool Result { get; set; }
}

public class UpdateProbabilityGamesStatusResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A page of a site's lottery games, by name, type and tab.
/// </summary>
public class GetProbabilityGamesPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    public int? Type { get; set; }

    public ProbabilityGamesType? ProbabilityGamesType { get; set; }
}

/// <summary>
/// A lottery game of the page, with its tab and how many played and won.
/// </summary>
public class GetProbabilityGamesPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public int Type { get; set; }

    public string ThumbImg { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public Status Status { get; set; }

    public DateTime CreationTime { get; set; }

    public ProbabilityGamesType? ProbabilityGamesType { get; set; }

    public int TotalJoinUser { get; set; }

    public int TotalWinUser { get; set; }
}

/// <summary>
/// A lottery game with its prizes; for a player also the last winners and how many plays are left.
/// </summary>
public class GetProbabilityGamesResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public int Type { get; set; }

    public int DeductionPointCount { get; set; }

    public string Synopsis { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public ProbabilityGamesJoinType JoinType { get; set; }

    public int JoinLimitTime { get; set; }

    public int TotalJoinLimitTime { get; set; }

    public ProbabilityGamesConfigDto Config { get; set; }

    public int WinCount { get; set; }

    public string Rules { get; set; }

    public string ShareTitle { get; set; }

    public string ShareDescription { get; set; }

    public string ThumbImg { get; set; }

    public Status Status { get; set; }

    /// <summary>
    /// The admin sees each prize's count and rate (GamePrizesDto), a player what it gives (PrizesDto).
    /// </summary>
    public IEnumerable<PrizesDto> ProbabilityGamePrizes { get; set; }

    public List<PrizeRecordsDto> ProbabilityGameRecords { get; set; }

    public int RemainderCount { get; set; }
}

/// <summary>
/// A prize as a player sees it.
/// </summary>
public class PrizesDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Thumb { get; set; }

    public PrizeType Type { get; set; }

    public Guid? RelateId { get; set; }

    public string RelatedName { get; set; }

    public int PointCount { get; set; }

    public decimal Capital { get; set; }
}

/// <summary>
/// A prize as the admin sees it.
/// </summary>
public class GamePrizesDto : PrizesDto
{
    public int Count { get; set; }

    public int RemainderCount { get; set; }

    public decimal Rate { get; set; }
}

/// <summary>
/// A recent win, with the winner's phone masked.
/// </summary>
public class PrizeRecordsDto
{
    public Guid PrizeId { get; set; }

    public string PrizeName { get; set; }

    public Guid UserId { get; set; }

    public string UserMobile { get; set; }

    public Guid? RelateId { get; set; }

    public string RelatedName { get; set; }

    public int RewardPointCount { get; set; }
}

/// <summary>
/// A page of a game's plays, by time, prize and whether they won.
/// </summary>
public class GetProbabilityGameRecordsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public Guid ProbabilityGameId { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public Guid? ProbabilityGamePrizesId { get; set; }

    public IsWin? IsWin { get; set; }
}

public class GetProbabilityGameRecordsPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string UserMobile { get; set; }

    public Guid PrizeId { get; set; }

    public string PrizeName { get; set; }

    public PrizeType PrizeType { get; set; }

    public bool IsWin { get; set; }

    public PrizeReceiveStatus PrizeReceiveStatus { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// A page of my wins, by prize type.
/// </summary>
public class GetProbabilityGamesUserRecordsRequestDto : PagedRequestDto
{
    public PrizeType? PrizeType { get; set; }
}

public class GetProbabilityGamesUserRecordsResponseDto
{
    public Guid Id { get; set; }

    public Guid GameId { get; set; }

    public Guid PrizeId { get; set; }

    public string PrizeName { get; set; }

    public PrizeType PrizeType { get; set; }

    public int RewardPointCount { get; set; }

    public decimal Capital { get; set; }

    public string RelatedName { get; set; }

    public PrizeReceiveStatus PrizeReceiveStatus { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// A page of a site's running lottery games.
/// </summary>
public class GetInProgressProbabilityGamesRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }
}

public class GetInProgressProbabilityGamesResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string ThumbImg { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }
}
