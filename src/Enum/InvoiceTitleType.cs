namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Who an invoice title names.
/// </summary>
public enum InvoiceTitleType
{
    Personal = 1,
    Company = 2
}
