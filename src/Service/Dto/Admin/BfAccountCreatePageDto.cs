/*
 * Request and row shapes for an admin page of opened accounts. The request adds three text filters
 * to the base paging fields, and each row carries the account's identifiers, type, contract and
 * serial numbers, and the holder's identity details.
 */
using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// A page of opened BaoFu accounts, by merchant, terminal and login number, newest first.
/// </summary>
public class BfAccountCreatePageRequestDto : PagedRequestDto
{
    public string MemberId { get; set; }

    public string TerminalId { get; set; }

    public string LoginNo { get; set; }
}

/// <summary>
/// Each row holds identity and contract fields only, with none of the card or bank fields the
/// registration entity keeps.
/// </summary>
public class BfAccountCreatePageResponseDto
{
    public Guid Id { get; set; }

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
}
