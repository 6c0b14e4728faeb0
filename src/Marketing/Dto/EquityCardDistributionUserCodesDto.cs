using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// A card holder's invite code.
/// </summary>
public class EquityCardDistributionUserCodesDto
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
