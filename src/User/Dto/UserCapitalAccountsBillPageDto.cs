using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

public class UserCapitalAccountsBillPageRequestDto : PagedRequestDto
{
    /// <summary>
    /// Any day of the month whose bill is asked for; none asks for all months.
    /// </summary>
    public DateTime? SearchTime { get; set; }

    public CapitalChanngeType? ChanngeType { get; set; }
}

/// <summary>
/// The bill of one month ("yyyy年MM月") on the page: what came in, what went out (negative) and the rows.
/// </summary>
public class UserCapitalAccountsBillPageResponseDto
{
    public string Date { get; set; }

    public decimal Income { get; set; }

    public decimal Expenditure { get; set; }

    public List<UserCapitalAccountsChangeDetailedDto> DetailedList { get; set; }
}

public class UserCapitalAccountsChangeDetailedDto
{
    public CapitalType Type { get; set; }

    public CapitalChanngeType ChanngeType { get; set; }

    public decimal AddCapital { get; set; }

    public decimal OldCapital { get; set; }

    public decimal NewCapital { get; set; }

    public decimal FrozenCapital { get; set; }

    public string Synopsis { get; set; }

    public DateTime CreateTime { get; set; }
}
