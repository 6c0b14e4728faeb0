/*
 * Builds an AfterSalesOrderGoods row by copying each argument into the matching property. It reads
 * nothing, checks nothing and saves nothing, so the entity exists only in memory until the caller
 * inserts it.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Copies the bought item onto its after-sale case; the caller saves it through IAfterSalesOrderGoodsRepository.
/// </summary>
public class AfterSalesOrderGoodsManager : DomainService
{
    /// <summary>
    /// Task.FromResult lets async callers await it, though the work is synchronous. Id is not set
    /// here and keeps its default until it is assigned elsewhere. The argument order must match
    /// exactly, because neighbours often share a type, such as goodsCode and goodsName.
    /// </summary>
    public Task<AfterSalesOrderGoods> CreateAsync(string siteCode, string channelCode, Guid afterSalesOrderId, string afterSalesOrderNo, Guid goodsId, string goodsCode,
        string goodsName, Guid skuId, string skuCode, string skuName, string title, string skuThumb, string specifications, int type, bool isGift, int count,
        decimal actualPrice, int usedPoints) =>
        Task.FromResult(new AfterSalesOrderGoods
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            AfterSalesOrderId = afterSalesOrderId,
            AfterSalesOrderNo = afterSalesOrderNo,
            GoodsId = goodsId,
            GoodsCode = goodsCode,
            GoodsName = goodsName,
            SKUId = skuId,
            SKUCode = skuCode,
            SKUName = skuName,
            Title = title,
            SKUThumb = skuThumb,
            Specifications = specifications,
            Type = type,
            IsGift = isGift,
            Count = count,
            ActualPrice = actualPrice,
            UsedPoints = usedPoints
        });
}
