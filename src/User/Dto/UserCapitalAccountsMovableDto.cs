using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// A movement of a user's money. Capital income (Capital, FrozenCapital, Type, ChanngeType, MovableType,
/// Synopsis) goes to the capital account; freezing and unfreezing (UserCapitalAccountsMovable, AmountPermitted)
/// move balance.
/// </summary>
public class UserCapitalAccountsMovableRequestDto
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public decimal Capital { get; set; }

    public decimal FrozenCapital { get; set; }

    public CapitalType Type { get; set; }

    public CapitalChanngeType ChanngeType { get; set; }

    public UserCapitalAccountMovableType MovableType { get; set; }

    public string Synopsis { get; set; }

    public UserCapitalAccountsMovableEnum UserCapitalAccountsMovable { get; set; }

    public decimal AmountPermitted { get; set; }
}

/// <summary>
/// The amount available after the movement.
/// </summary>
public class UserCapitalAccountsMovableResponseDto
{
    public decimal UserCapitalAccountsAmountPermitted { get; set; }
}
