using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Marketing.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A card exchange entry as the admin sees it (cached under Equity_Cards_Exchange_{id}), with the inviter's team.
/// </summary>
public class EquityCardExchangeDto
{
    public Guid Id { get; set; }

    public DateTime BuyDate { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public string Mobile { get; set; }

    public decimal PayAmount { get; set; }

    public EquityCardExchangeStatus Status { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid? GroupId { get; set; }
}

/// <summary>
/// An exchange entry's buyer, card, inviter and purchase.
/// </summary>
public class EquityCardExchangeUpdateDto
{
    public string Mobile { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public Guid? InviterId { get; set; }

    public DateTime BuyDate { get; set; }

    public decimal PayAmount { get; set; }
}

/// <summary>
/// A new exchange entry of a site.
/// </summary>
public class EquityCardExchangeCreateDto : EquityCardExchangeUpdateDto
{
    public string SiteCode { get; set; }
}

/// <summary>
/// Whether the change was saved.
/// </summary>
public class EquityCardExchangeCreateUpdateResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// A page of a site's exchange entries, by mobile, buying date and status, newest first.
/// </summary>
public class EquityCardExchangePageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public int? Status { get; set; }
}

public class EquityCardExchangePageResponseDto
{
    public Guid Id { get; set; }

    public string Mobile { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public EquityCardExchangeStatus Status { get; set; }

    public DateTime BuyDate { get; set; }

    public decimal PayAmount { get; set; }

    public DateTime? ValidStartTime { get; set; }

    public DateTime? ValidEndTime { get; set; }
}

/// <summary>
/// The exchange entries to export: the same filters as the page.
/// </summary>
public class EquityCardExchangeExportRequestDto : EquityCardExchangePageRequestDto
{
}

/// <summary>
/// An exported exchange entry, with its status and validity as text.
/// </summary>
public class EquityCardExchangeExportResponseDto
{
    public string Mobile { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public string Status { get; set; }

    public DateTime BuyDate { get; set; }

    public decimal PayAmount { get; set; }

    public string ValidTime { get; set; }
}
