namespace QuaviNia.XTime.Common.Enum.Invoice;

/// <summary>
/// The state of a total order's invoice; 红冲 is one cancelled by a red-letter reversal.
/// </summary>
public enum InvoiceStatus
{
    红冲 = 4
}
