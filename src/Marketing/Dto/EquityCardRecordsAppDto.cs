namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// Which of my card records to read the latest of: on a site, of a card given by Id or by code.
/// </summary>
public class EquityCardRecordsLatestRequestDto
{
    public string SiteCode { get; set; }

    public Guid? EquityCardId { get; set; }

    public string Code { get; set; }
}

/// <summary>
/// A new card record of a user: the card, its validity and its Config (JSON).
/// </summary>
public class EquityCardRecordsCreateDto
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public string Config { get; set; }

    public string Remark { get; set; }

    public string OrderNo { get; set; }
}

/// <summary>
/// A card a user holds, and when it is valid.
/// </summary>
public class UserEquityCardsDto
{
    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public string Remark { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// The outcome of opening a paid card (医加壹 / distribution).
/// </summary>
public class EquityCardDistributionRegisterYjyResponseDto
{
}
