/*
 * Builds GoodsCollect favourites from values the caller already holds. It performs no lookups and
 * no validation.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes users' favourites; the caller saves them through IGoodsCollectRepository.
/// </summary>
public class GoodsCollectManager : DomainService
{
    /// <summary>
    /// Nothing is awaited, so the task is already complete when returned. CreateTime uses the
    /// server's local time (DateTime.Now), not UTC.
    /// </summary>
    public Task<GoodsCollect> CreateAsync(string siteCode, string channelCode, Guid userId, Guid goodsId, string goodsCode, string goodsName, Guid skuId, string skuCode, string skuName, decimal price, string thumb, string title, string specifications) =>
        Task.FromResult(new GoodsCollect
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            UserId = userId,
            GoodsId = goodsId,
            GoodsCode = goodsCode,
            GoodsName = goodsName,
            SkuId = skuId,
            SkuCode = skuCode,
            SkuName = skuName,
            Price = price,
            Thumb = thumb,
            Title = title,
            Specifications = specifications,
            CreateTime = DateTime.Now
        });
}
