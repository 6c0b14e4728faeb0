using Volo.Abp.Application.Dtos;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of cards with their site's name, by site, name, status, validity type and how the card is got.
/// </summary>
public class EquityCardsPageRequestDto : PagedAndSortedResultRequestDto
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public int Status { get; set; }

    public int ValidityType { get; set; }

    public new int GetType { get; set; }
}

public class EquityCardsPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string SiteName { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public int Status { get; set; }

    public int Stock { get; set; }

    public new int GetType { get; set; }

    public decimal Price { get; set; }

    public int TotalPayCount { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int TotalPoints { get; set; }

    public int LimitCount { get; set; }

    public int ValidityType { get; set; }

    public int TimeUnit { get; set; }

    public int ValidityCount { get; set; }

    public DateTime? ValidityStartTime { get; set; }

    public DateTime? ValidityEndTime { get; set; }

    public string TargetUrl { get; set; }

    public string Synopsis { get; set; }

    public string ServiceMobile { get; set; }

    public string BackGroundImage { get; set; }

    public int BackGroundType { get; set; }

    public string BackGroundColor { get; set; }

    public bool IsCanShared { get; set; }

    public bool IsDistribution { get; set; }
}

/// <summary>
/// A card's content: its look, how it is got and how long it is valid, and its Config.
/// </summary>
public class EquityCardsUpdateRequestDto
{
    public string Name { get; set; }

    public string Synopsis { get; set; }

    public string BackGroundColor { get; set; }

    public string BackGroundImage { get; set; }

    public int BackGroundType { get; set; }

    public int ValidityType { get; set; }

    public int TimeUnit { get; set; }

    public int ValidityCount { get; set; }

    public DateTime? ValidityStartTime { get; set; }

    public DateTime? ValidityEndTime { get; set; }

    public string ServiceMobile { get; set; }

    public EquityCardConfigDto Config { get; set; }

    public bool IsCanShared { get; set; }

    public string Agreement { get; set; }

    public int Status { get; set; }

    public int Stock { get; set; }

    public new int GetType { get; set; }

    public decimal Price { get; set; }

    public int TotalPayCount { get; set; }

    public decimal TotalPayMoney { get; set; }

    public int TotalPoints { get; set; }

    public int LimitCount { get; set; }

    public string TargetUrl { get; set; }

    public bool IsDistribution { get; set; }

    public int Sort { get; set; }
}

/// <summary>
/// A new card of a site: its content with its code and icon.
/// </summary>
public class EquityCardsCreateRequestDto : EquityCardsUpdateRequestDto
{
    public string SiteCode { get; set; }

    public string Code { get; set; }

    public string Ico { get; set; }
}

/// <summary>
/// The saved card's Id and whether it was saved.
/// </summary>
public class EquityCardsCreateResponseDto
{
    public Guid Id { get; set; }

    public bool Result { get; set; }
}

public class EquityCardsUpdateResponseDto
{
    public Guid Id { get; set; }

    public bool Result { get; set; }
}

/// <summary>
/// Whether the card was deleted.
/// </summary>
public class EquityCardsDeleteResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A card's new status.
/// </summary>
public class EquityCardsUpdateStatusRequestDto
{
    public Guid EquityCardsId { get; set; }

    public int Status { get; set; }
}

public class EquityCardsUpdateStatusResponseDto
{
    public bool Result { get; set; }
}
