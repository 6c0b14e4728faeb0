using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto;

/// <summary>
/// The price of an insured card for the holder's information in Config.AdditionalInformation.
/// </summary>
public class EquityCardPriceCalculateDto
{
    public Guid EquityCardId { get; set; }

    public bool IsSignatureImgEmpty { get; set; }

    public EquityCardConfigDto Config { get; set; }
}

public class EquityCardPriceCalculateResponseDto
{
    public decimal CalculatePrice { get; set; }
}

/// <summary>
/// The holder's information an insured card's price is calculated from (JSON names as the form sends them).
/// </summary>
public class EquityCardPriceCalculateConfigDto
{
    public string name { get; set; }

    public string cardNum { get; set; }

    public string mobile { get; set; }

    public string signatureImg { get; set; }

    public EquityCardPriceCalculateBirthWeeksDto BirthWeeks { get; set; }

    public int ensurePlan { get; set; }

    public int isSocial { get; set; }

    public int benefit { get; set; }
}

public class EquityCardPriceCalculateBirthWeeksDto
{
    public int Weeks { get; set; }
}

/// <summary>
/// An order for a card: the buyer, the application paid through, and the holder's information for the price.
/// </summary>
public class EquityCardOrderCreateDto
{
    public string SiteCode { get; set; }

    public Guid EquityCardId { get; set; }

    public EquityCardPriceCalculateConfigDto Config { get; set; }

    public Guid AppId { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string UserRealName { get; set; }

    public string MemberId { get; set; }

    public string UserPhone { get; set; }

    public DeliveryType DeliveryType { get; set; }

    public string UnionId { get; set; }

    public Guid? OrderId { get; set; }

    public string StockServerName { get; set; }
}

/// <summary>
/// What to pay for a card order, and for whom.
/// </summary>
public class OrderPayInfoRequestDto
{
    public string OutTradeNo { get; set; }

    public Guid AppId { get; set; }

    public Guid? TenantId { get; set; }

    public string NotifyUrl { get; set; }

    public string ReturnUrl { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public string StockServerName { get; set; }

    public decimal BeUsedMoney { get; set; }

    public string BeUsedOrderNo { get; set; }

    public string BeUsedMoneyCompare { get; set; }

    public decimal TotalAmount { get; set; }

    public string OrderNo { get; set; }

    public string Subject { get; set; }

    public string Synopsis { get; set; }

    public string EquityCardName { get; set; }
}
