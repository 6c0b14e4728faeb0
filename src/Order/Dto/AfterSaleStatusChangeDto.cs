using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The state an after-sale case moves to, with a note, who moves it, and the parcel goods go back in.
/// </summary>
public class AfterSaleStatusChangeRequestDto
{
    public AfterSaleStatus AfterSaleStatus { get; set; }

    public string Message { get; set; }

    public OperatorType OperatorType { get; set; }

    public Guid LogisticsId { get; set; }

    public string LogisticsNo { get; set; }
}

public class AfterSaleStatusChangeResponseDto
{
    public bool Result { get; set; }
}
