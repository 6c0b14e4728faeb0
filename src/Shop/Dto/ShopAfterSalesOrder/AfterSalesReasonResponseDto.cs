namespace QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;

/// <summary>
/// A reason an after-sale case may give, and what it must come with.
/// </summary>
public class AfterSalesReasonResponseDto
{
    public long ReasonTextId { get; set; }

    public string Reason { get; set; }

    public bool ProofRequired { get; set; }

    public bool RefundDescRequired { get; set; }
}
