namespace QuaviNia.XTime.PagingBase.AbpPaging;

/// <summary>
/// A page request by 1-based page number and page size.
/// </summary>
public class PagedRequestDto
{
    public int PageIndex { get; set; }

    public int PageSize { get; set; }

    /// <summary>
    /// The rows before the page: (PageIndex - 1) * PageSize, never below 0.
    /// </summary>
    public int GetSkipCount() => Math.Max(0, (PageIndex - 1) * PageSize);
}
