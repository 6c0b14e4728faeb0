/*
 * Pages and counts goods through one shared filter step, so a listing page and its total always
 * apply the same conditions. FilterAsync turns a loosely typed dictionary into chained Where
 * clauses. GetPagedListAsync then sorts, either by a dynamic sort string or by a fixed list of
 * keys whose directions the caller supplies, and applies Skip/Take. GetCountAsync reuses the
 * filter unchanged and leaves out sorting and paging.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Shop.Domain.Shared;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.ShopGoods.Enum;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GoodsRepository : EfCoreRepository<ShopDbContext, Goods.Goods, Guid>, IGoodsRepository
{
    public GoodsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }

    /// <summary>
    /// Returns one page of filtered goods. A non-blank sorting string takes precedence, and
    /// orderBys is read only when sorting is blank.
    /// </summary>
    public async Task<List<Goods.Goods>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting, Dictionary<string, object> filters, List<OrderBy<Goods.Goods, Guid>> orderBys)
    {
        var query = await FilterAsync(filters);
        if (!string.IsNullOrWhiteSpace(sorting))
        {
            // Parsed at run time by System.Linq.Dynamic.Core, for example "Sort desc,
            // CreationTime"; an unknown property name throws here rather than at compile time.
            query = query.OrderBy(sorting);
        }
        else
        {
            // Directions are matched to keys by position, and only each entry's Type is read. For
            // example, orderBys [DESC, ASC] gives IsTop descending, then Sort ascending; any
            // entries past the third are ignored.
            var keys = new List<Expression<Func<Goods.Goods, object>>> { x => x.IsTop, x => x.Sort, x => x.CreationTime };
            IOrderedQueryable<Goods.Goods> ordered = null;
            for (var i = 0; i < orderBys.Count && i < keys.Count; i++)
            {
                var descending = orderBys[i].Type == OrderByType.DESC;
                ordered = ordered == null
                    ? (descending ? query.OrderByDescending(keys[i]) : query.OrderBy(keys[i]))
                    : (descending ? ordered.ThenByDescending(keys[i]) : ordered.ThenBy(keys[i]));
            }

            // With an empty orderBys, no ORDER BY is added, so Skip/Take runs over rows whose
            // order the database does not guarantee.
            query = ordered ?? query;
        }

        return await query.Skip(skipCount).Take(maxResultCount).ToListAsync();
    }

    /// <summary>
    /// Counts with the same filters as the page query but without sorting or paging, so the total
    /// matches what paging walks through.
    /// </summary>
    public async Task<long> GetCountAsync(Dictionary<string, object> filters) => await (await FilterAsync(filters)).LongCountAsync();

    /// <summary>
    /// An absent key applies no condition. A present key must hold exactly the expected boxed type,
    /// and a wrong type or a null makes the cast throw.
    /// </summary>
    private async Task<IQueryable<Goods.Goods>> FilterAsync(Dictionary<string, object> filters)
    {
        var dbContext = await GetDbContextAsync();
        IQueryable<Goods.Goods> query = dbContext.Goods;
        if (filters.TryGetValue("ChannelId", out var channelId))
        {
            // Each value is copied into a typed local before the lambda, so EF Core sends it as a
            // query parameter.
            var channelIdValue = (Guid)channelId;
            query = query.Where(x => x.ChannelId == channelIdValue);
        }
        if (filters.TryGetValue("SiteId", out var siteId))
        {
            var siteIdValue = (Guid)siteId;
            query = query.Where(x => x.SiteId == siteIdValue);
        }
        if (filters.TryGetValue("Title", out var title))
        {
            var name = (string)title;
            // Translated by EF Core into a SQL LIKE substring match on Name.
            query = query.Where(x => x.Name.Contains(name));
        }
        if (filters.TryGetValue("CategoriesIds", out var categoriesIds))
        {
            var categoryIds = ((IEnumerable<Guid>)categoriesIds).ToList();
            // Becomes a correlated EXISTS over the GoodsCategories link table. A goods row matches
            // if any one of its categories is in the list, and an empty list matches no goods.
            query = query.Where(x => dbContext.Set<GoodsCategories>().Any(c => c.GoodsId == x.Id && categoryIds.Contains(c.CategoryId)));
        }
        if (filters.TryGetValue("CreationTime", out var creationTime))
        {
            var from = (DateTime)creationTime;
            // Lower bound only, and inclusive; no upper bound is applied.
            query = query.Where(x => x.CreationTime >= from);
        }
        if (filters.TryGetValue("IsNew", out var isNew))
        {
            var isNewValue = (bool)isNew;
            query = query.Where(x => x.IsNew == isNewValue);
        }
        if (filters.TryGetValue("IsShow", out var isShow))
        {
            var isShowValue = (bool)isShow;
            query = query.Where(x => x.IsShow == isShowValue);
        }
        if (filters.TryGetValue("IsSoldOut", out var isSoldOut))
        {
            var isSoldOutValue = (bool)isSoldOut;
            query = query.Where(x => x.IsSoldOut == isSoldOutValue);
        }
        if (filters.TryGetValue("IsTop", out var isTop))
        {
            var isTopValue = (bool)isTop;
            query = query.Where(x => x.IsTop == isTopValue);
        }
        if (filters.TryGetValue("StatusList", out var statusList))
        {
            var statuses = ((IEnumerable<int>)statusList).ToList();
            // Any sequence of int works, such as an array or a list, and an empty one filters out
            // every row.
            query = query.Where(x => statuses.Contains(x.Status));
        }

        return query;
    }
}
