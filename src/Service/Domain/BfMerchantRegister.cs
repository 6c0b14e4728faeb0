using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// A merchant account opened with BaoFu under a member and terminal: the account holder, their card and contact, and
/// BaoFu's login number and (once the open notify says so) contract number.
/// </summary>
public class BfMerchantRegister : FullAuditedAggregateRoot<Guid>
{
    protected BfMerchantRegister()
    {
    }

    public BfMerchantRegister(Guid id) : base(id)
    {
    }

    public string MemberId { get; set; }

    public string TerminalId { get; set; }

    public int AccType { get; set; }

    public string ContractNo { get; set; }

    public string TransSerialNo { get; set; }

    public string LoginNo { get; set; }

    public string Email { get; set; }

    public bool SelfEmployed { get; set; }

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
/// A BaoFu member and terminal the shop opens accounts under; Config holds the account API's settings as JSON.
/// </summary>
public class BfAccountConfig : FullAuditedAggregateRoot<Guid>
{
    public string MemberId { get; set; }

    public string TerminalId { get; set; }

    public string Config { get; set; }
}
