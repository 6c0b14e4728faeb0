using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The state an after-sale case moves to, with a note.
/// </summary>
public class AfterSaleStatusChangeRequestDto
{
    public AfterSaleStatus AfterSaleStatus { get; set; }

    public string Message { get; set; }
}

public class AfterSaleStatusChangeResponseDto
{
    public bool Result { get; set; }
}
