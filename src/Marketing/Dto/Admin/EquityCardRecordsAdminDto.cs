using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Marketing.Enum;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of card records, by holder, release, site, exchange status, amount paid and creation time, newest first.
/// </summary>
public class EquityCardRecordsPageRequestDto : PagedRequestDto
{
    public Guid? UserId { get; set; }

    public string UserName { get; set; }

    public bool? IsRelease { get; set; }

    public Guid? SiteId { get; set; }

    public EquityCardExchangeStatus? Status { get; set; }

    public decimal? MinPrice { get; set; }

    public decimal? MaxPrice { get; set; }

    public DateTime? BeginTime { get; set; }

    public DateTime? EndTime { get; set; }
}

/// <summary>
/// A card record with its exchange or order, the holder's mobile, WeChat names, consultant and inviter.
/// </summary>
public class EquityCardRecordsPageResponseDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public string ValidiTimeStr { get; set; }

    public EquityCardConfigDto Config { get; set; }

    public string Remark { get; set; }

    public DateTime CreateDate { get; set; }

    public string InviterName { get; set; }

    public string Inviter { get; set; }

    public string UnionId { get; set; }

    public string ConsultantName { get; set; }

    public string Mobile { get; set; }

    public string OrderNo { get; set; }

    public decimal? Money { get; set; }

    public string StatusName { get; set; }

    public string WeChatNickName { get; set; }
}

/// <summary>
/// The holder's extra information of a card record, read from its JSON.
/// </summary>
public class EquityCardRecordsExportDto
{
    public string name { get; set; }

    public string cardNum { get; set; }

    public string mobile { get; set; }

    public string babyName { get; set; }

    public string babySex { get; set; }

    public string babyCard { get; set; }

    public string signatureImg { get; set; }
}

/// <summary>
/// A row of the holders' information export.
/// </summary>
public class EquityCardRecordsExportInfoDto
{
    public string UserName { get; set; }

    public string UnionId { get; set; }

    public string CreateDate { get; set; }

    public string name { get; set; }

    public string cardNum { get; set; }

    public string mobile { get; set; }

    public string babyName { get; set; }

    public string babySex { get; set; }

    public string babyCard { get; set; }

    public string signatureImg { get; set; }
}

/// <summary>
/// A row of the sales export.
/// </summary>
public class EquityCardRecordsExportFormDto
{
    public string UserName { get; set; }

    public string EquityCardName { get; set; }

    public string UnionId { get; set; }

    public string WeChatNickName { get; set; }

    public string Mobile { get; set; }

    public string ConsultantName { get; set; }

    public string ValidiTimeStr { get; set; }

    public decimal? Money { get; set; }

    public DateTime CreateDate { get; set; }

    public string OrderNo { get; set; }

    public string InviterName { get; set; }

    public string StatusName { get; set; }

    public string name { get; set; }

    public string cardNum { get; set; }

    public string mobile { get; set; }
}
