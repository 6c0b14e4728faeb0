using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card a user holds (cached under Equity_Cards_Record_{id}), with its Config read from JSON.
/// </summary>
public class EquityCardRecordsDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public EquityCardConfigDto Config { get; set; }

    public string Remark { get; set; }

    public DateTime CreateDate { get; set; }
}

/// <summary>
/// The Config of a card or of a card record: the holder's extra information (JSON) and the card's distribution
/// shares.
/// </summary>
public class EquityCardConfigDto
{
    public string AdditionalInformation { get; set; }

    public EquityCardDistributionConfigDto DistributionConfig { get; set; }
}

/// <summary>
/// A card's distribution shares, whole percents of the paid amount for the first and second layer.
/// </summary>
public class EquityCardDistributionConfigDto
{
    public float? PercentLv1 { get; set; }

    public float? PercentLv2 { get; set; }
}

/// <summary>
/// A card record's new Config, and why it is changed.
/// </summary>
public class EquityCardRecordsUpdateDto
{
    public Guid RecordId { get; set; }

    public EquityCardRecordsUpdateType UpdateType { get; set; }

    public EquityCardConfigDto Config { get; set; }
}

/// <summary>
/// Whether the card record was saved, and its Id.
/// </summary>
public class EquityCardRecordsCreateUpdateResponseDto
{
    public bool Result { get; set; }

    public Guid RecordId { get; set; }
}
