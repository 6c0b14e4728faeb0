using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// The fields of an invoice title that an update may change; its tax invoice type stays.
/// </summary>
public class UpdateUserInvoiceTitleRequestDto
{
    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    public bool IsDefault { get; set; }
}

public class CreateUserInvoiceTitleRequestDto : UpdateUserInvoiceTitleRequestDto
{
    public string SiteCode { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }
}

public class UserInvoiceTitleIsDefaultRequestDto
{
    public bool IsDefault { get; set; }
}

/// <summary>
/// Result is true when the change was made.
/// </summary>
public class CreateUserInvoiceTitleResponseDto
{
    public bool Result { get; set; }
}

public class UpdateUserInvoiceTitleResponseDto : CreateUserInvoiceTitleResponseDto
{
}

public class DeleteUserInvoiceTitleResponseDto : CreateUserInvoiceTitleResponseDto
{
}

public class UserInvoiceTitleIsDefaultResponseDto : CreateUserInvoiceTitleResponseDto
{
}
