namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The kind of VAT invoice.
/// </summary>
public enum TaxInvoiceType
{
    Ordinary = 1,
    Special = 2
}
