namespace QuaviNia.XTime.Common.Enum.Invoice;

/// <summary>
/// The state of a total order's invoice; 红冲 is one cancelled by a red-letter reversal.
/// </summary>
public enum InvoiceStatus
{
    NotApply = 0,

    /// <summary>Asked for, waiting for the shop.</summary>
    Processing = 1,

    Rejected = 2,

    /// <summary>Issued.</summary>
    Success = 3,

    红冲 = 4
}
