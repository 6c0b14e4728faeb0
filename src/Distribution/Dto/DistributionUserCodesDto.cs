using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Shop.Distribution.Dto;

/// <summary>
/// A user's invite code.
/// </summary>
public class DistributionUserCodesDto
{
    public Guid UserId { get; set; }

    public string Code { get; set; }

    public Status Status { get; set; }
}
