namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The kind of VAT invoice.
/// </summary>
public enum TaxInvoiceType
{
    Ordinary = 1,
    Special = 2
}

/// <summary>
/// How an invoice is issued.
/// </summary>
public enum InvoiceType
{
    Electronic = 1,
    Paper = 2
}
