namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// A BaoFu (宝付) account to open for a merchant terminal; the account fields are copied by name into BaoFu's AccInfo.
/// </summary>
public class BfAccountCreateRequestDto
{
    public string MemberId { get; set; }

    public string TerminalId { get; set; }

    public int AccType { get; set; }

    /// <summary>
    /// Where BaoFu posts the result; empty means App:BfPayCallbackUrl + the register-call-back route.
    /// </summary>
    public string NotifyUrl { get; set; }

    public string Email { get; set; }

    public string CustomerName { get; set; }

    public string AliasName { get; set; }

    public string CertificateNo { get; set; }

    public string CertificateType { get; set; }

    public string CorporateName { get; set; }

    public string CorporateCertType { get; set; }

    public string CorporateCertId { get; set; }

    public string CorporateMobile { get; set; }

    public string IndustryId { get; set; }

    public string ContactName { get; set; }

    public string ContactMobile { get; set; }

    public string CardNo { get; set; }

    public string BankName { get; set; }

    public string DepositBankProvince { get; set; }

    public string DepositBankCity { get; set; }

    public string DepositBankName { get; set; }

    public string RegisterCapital { get; set; }

    public string CardUserName { get; set; }

    public string PlatformNo { get; set; }

    public string PlatformTerminalId { get; set; }
}

/// <summary>
/// Whether BaoFu accepted the account, and the register row that records it.
/// </summary>
public class BfAccountCreateResponseDto
{
    public bool Result { get; set; }

    public Guid RegisterId { get; set; }
}
