using QuaviNia.XTime.Shop.Domain.Shared;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsRepository : IRepository<Goods, Guid>
{
    /// <summary>
    /// A page of the goods that match the filters (keys ChannelId, SiteId, Title, CategoriesIds, CreationTime,
    /// IsNew, IsShow, IsSoldOut, IsTop, StatusList), ordered by sorting when given, else by orderBys: the first
    /// sorts by IsTop, the second by Sort, the third by CreationTime.
    /// </summary>
    Task<List<Goods>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, Dictionary<string, object> filters, List<OrderBy<Goods, Guid>> orderBys);

    /// <summary>
    /// How many goods match the filters of GetPagedListAsync.
    /// </summary>
    Task<long> GetCountAsync(Dictionary<string, object> filters);
}
