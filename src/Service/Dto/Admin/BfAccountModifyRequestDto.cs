namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// New card and contact details of an opened BaoFu account; the fields are copied by name into BaoFu's AccInfoModify.
/// </summary>
public class BfAccountModifyRequestDto
{
    public Guid RegisterId { get; set; }

    public string CardNo { get; set; }

    public string BankName { get; set; }

    public string DepositBankProvince { get; set; }

    public string DepositBankCity { get; set; }

    public string DepositBankName { get; set; }

    public string ContactName { get; set; }

    public string ContactMobile { get; set; }

    public string CorporateMobile { get; set; }
}
