/*
 * Shapes the admin calls for activity pages: a paged, filtered list, create, update, status
 * change, delete and copy. Create extends the update body with SiteCode and ChannelCode, which
 * ActivityPageManager sets only when a page is made, so an update can't move a page to another
 * site or channel. Every write answers with the single Result flag of ShopActivityPageResultDto,
 * each through its own subclass.
 */
using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// A page of activity pages, by name, status and type, highest Sort first.
/// </summary>
public class GetShopActivityPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Keyword { get; set; }

    public int? Status { get; set; }

    public int? Type { get; set; }
}

public class GetShopActivityPageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Name { get; set; }

    public string Thumb { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    public int Status { get; set; }

    public int Type { get; set; }

    public int Sort { get; set; }

    public DateTime CreationTime { get; set; }
}

/// <summary>
/// An activity page's content.
/// </summary>
public class UpdateShopActivityPageRequestDto
{
    public string Name { get; set; }

    public string Thumb { get; set; }

    public string Synopsis { get; set; }

    public string Code { get; set; }

    /// <summary>
    /// Only the write bodies carry Config; the list row leaves it out.
    /// </summary>
    public string Config { get; set; }

    public int Status { get; set; }

    public int Type { get; set; }

    public int Sort { get; set; }
}

/// <summary>
/// A new activity page of a site's channel.
/// </summary>
public class CreateShopActivityPageRequestDto : UpdateShopActivityPageRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// Status travels alone here; ActivityPageManager.UpdateStatus changes just that field.
/// </summary>
public class UpdateShopActivityPageStatusRequestDto
{
    public int Status { get; set; }
}

/// <summary>
/// Whether the change was saved.
/// </summary>
public class ShopActivityPageResultDto
{
    public bool Result { get; set; }
}

public class CreateShopActivityPageResponseDto : ShopActivityPageResultDto
{
}

public class UpdateShopActivityPageResponseDto : ShopActivityPageResultDto
{
}

public class DeleteShopActivityPageResponseDto : ShopActivityPageResultDto
{
}

public class UpdateShopActivityPageStatusResponseDto : ShopActivityPageResultDto
{
}

public class CopyShopActivityPageResponseDto : ShopActivityPageResultDto
{
}
