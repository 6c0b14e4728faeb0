/*
 * Builds one unsaved category link per given category id, copying the goods, channel and site onto
 * each; the returned task is already complete.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes a goods' category links; the caller saves them through IGoodsCategoriesRepository.
/// </summary>
public class GoodsCategoriesManager : DomainService
{
    /// <summary>
    /// Ids are not deduplicated: [A, A] gives two links to A, and an empty list gives none.
    /// </summary>
    public Task<List<GoodsCategories>> CreateManyAsync(Guid goodsId, Guid channelId, string channelCode, List<Guid> categoryIds, Guid siteId, string siteCode) =>
        Task.FromResult(categoryIds.Select(categoryId => new GoodsCategories
        {
            GoodsId = goodsId,
            CategoryId = categoryId,
            ChannelId = channelId,
            ChannelCode = channelCode,
            SiteId = siteId,
            SiteCode = siteCode
        }).ToList());
}
