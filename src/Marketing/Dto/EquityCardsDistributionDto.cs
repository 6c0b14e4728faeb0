using QuaviNia.XTime.Shop.Marketing.Dto.Home;
using QuaviNia.XTime.Shop.Shop.Dto;

namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// The outcome of a card sale's distribution settlement.
/// </summary>
public class EquityCardDistributionCapitalCalResponseDto
{
}

/// <summary>
/// A distributor's commission for a sold card: the card, the order paid, the distributor's layer and invitee count.
/// </summary>
public class InvitationCapitalCalRequestDto
{
    public EquityCardsDto EquityCardsDto { get; set; }

    public ShopOrderInfo ShopOrderDto { get; set; }

    public int Layer { get; set; }

    public int InvitationCount { get; set; }
}

public class EquityCardDistributionInvitationCapitalCalDto
{
    public decimal Commission { get; set; }
}

/// <summary>
/// A distributor's commission record for a card record, on a layer.
/// </summary>
public class ExecuteInvitationCapitalInfoRequestDto
{
    public ExecuteInvitationCapitalInfoUserDto User { get; set; }

    public int Layer { get; set; }

    public EquityCardRecordsDto EquityCardRecordsDto { get; set; }
}

public class ExecuteInvitationCapitalInfoUserDto
{
    public Guid Id { get; set; }
}

public class ExecuteInvitationCapitalInfoDto
{
}
