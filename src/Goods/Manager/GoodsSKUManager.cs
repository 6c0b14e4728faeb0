/*
 * Builds GoodsSKU entities and changes their fields in memory. CreateAsync fixes the identifying
 * fields once, then hands the new object to UpdateAsync, so a create and a later edit assign the
 * remaining fields the same way. The shorter CreateAsync only forwards to the full one.
 * UpdateStockAsync is the one method that loads from IGoodsSkuRepository. The other methods change
 * the instance they are given, do no I/O and complete synchronously.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes and changes SKUs; the caller saves them through IGoodsSkuRepository. The callers pass fixed values in
/// the slots named unknownN, whose meaning the code does not show; they are not kept.
/// </summary>
public class GoodsSKUManager : DomainService
{
    /// <summary>
    /// Used only by UpdateStockAsync to load a SKU; nothing in this class inserts or updates
    /// through it.
    /// </summary>
    private readonly IGoodsSkuRepository _goodsSkuRepository;

    public GoodsSKUManager(IGoodsSkuRepository goodsSkuRepository)
    {
        _goodsSkuRepository = goodsSkuRepository;
    }

    /// <summary>
    /// A new SKU of the goods, with a fresh Code.
    /// </summary>
    public async Task<GoodsSKU> CreateAsync(Guid id, Guid goodsId, string title, string name, string barCode, string specifications,
        decimal price, decimal marketPrice, decimal costPrice, decimal originalPrice, int stock, int unknown12, int unknown13, int unknown14,
        int unknown15, int minBuy, int unknown17, int unknown18, int unknown19, string thumb, string images, int type,
        int unknown23, int unknown24, int unknown25, int unknown26, int unknown27, int unknown28, int unknown29, bool unknown30, bool unknown31,
        decimal unknown32, int unknown33, bool unknown34, ReduceStockType reduceStockType, Guid deliveryTemplateId, string unknown37,
        string unknown38, Guid unknown39, Guid channelId, string channelCode, Guid siteId, string siteCode, int sort, int status,
        bool isDefault, string equityCardPrice, long lmSkuId)
    {
        // The caller's id is both the entity key and the only input given to GoodsManager.NewCode
        // for the Code.
        var sku = new GoodsSKU(id)
        {
            GoodsId = goodsId,
            Code = GoodsManager.NewCode(id),
            ReduceStockType = reduceStockType,
            ChannelId = channelId,
            ChannelCode = channelCode,
            SiteId = siteId,
            SiteCode = siteCode,
            LMSkuId = lmSkuId
        };
        // Every other field is set through UpdateAsync, so a field added there is filled on create
        // as well, without touching this method.
        await UpdateAsync(sku, title, name, barCode, specifications, price, marketPrice, costPrice, originalPrice, stock, unknown12, unknown13,
            unknown14, unknown15, minBuy, unknown17, unknown18, unknown19, thumb, images, type, unknown23, unknown24, unknown25, unknown26,
            unknown27, unknown28, unknown29, unknown30, unknown31, unknown32, unknown33, unknown34, deliveryTemplateId, unknown37, unknown38,
            unknown39, sort, status, isDefault, equityCardPrice);
        return sku;
    }

    /// <summary>
    /// A new SKU of the goods that keeps the default ReduceStockType.
    /// </summary>
    public Task<GoodsSKU> CreateAsync(Guid id, Guid goodsId, string title, string name, string barCode, string specifications,
        decimal price, decimal marketPrice, decimal costPrice, decimal originalPrice, int stock, int unknown12, int unknown13, int unknown14,
        int unknown15, int minBuy, int unknown17, int unknown18, int unknown19, string thumb, string images, int type,
        int unknown23, int unknown24, int unknown25, int unknown26, int unknown27, int unknown28, int unknown29, bool unknown30, bool unknown31,
        decimal unknown32, int unknown33, bool unknown34, Guid deliveryTemplateId, string unknown37,
        string unknown38, Guid unknown39, Guid channelId, string channelCode, Guid siteId, string siteCode, int sort, int status,
        bool isDefault, string equityCardPrice, long lmSkuId) =>
        CreateAsync(id, goodsId, title, name, barCode, specifications, price, marketPrice, costPrice, originalPrice, stock, unknown12, unknown13,
            unknown14, unknown15, minBuy, unknown17, unknown18, unknown19, thumb, images, type, unknown23, unknown24, unknown25, unknown26,
            unknown27, unknown28, unknown29, unknown30, unknown31, unknown32, unknown33, unknown34, default, deliveryTemplateId, unknown37,
            unknown38, unknown39, channelId, channelCode, siteId, siteCode, sort, status, isDefault, equityCardPrice, lmSkuId);

    /// <summary>
    /// Sets the SKU's fields; its goods, code, site, channel, ReduceStockType and mall link stay.
    /// </summary>
    public Task UpdateAsync(GoodsSKU sku, string title, string name, string barCode, string specifications, decimal price,
        decimal marketPrice, decimal costPrice, decimal originalPrice, int stock, int unknown12, int unknown13, int unknown14, int unknown15,
        int minBuy, int unknown17, int unknown18, int unknown19, string thumb, string images, int type, int unknown23, int unknown24,
        int unknown25, int unknown26, int unknown27, int unknown28, int unknown29, bool unknown30, bool unknown31, decimal unknown32,
        int unknown33, bool unknown34, Guid deliveryTemplateId, string unknown37, string unknown38, Guid unknown39, int sort, int status,
        bool isDefault, string equityCardPrice)
    {
        // Values are stored as given: a negative stock or a null title reaches the entity
        // unchanged.
        sku.Title = title;
        sku.Name = name;
        sku.BarCode = barCode;
        sku.Specifications = specifications;
        sku.Price = price;
        sku.MarketPrice = marketPrice;
        sku.CostPrice = costPrice;
        sku.OriginalPrice = originalPrice;
        sku.Stock = stock;
        sku.MinBuy = minBuy;
        sku.Thumb = thumb;
        sku.Images = images;
        sku.Type = type;
        sku.DeliveryTemplateId = deliveryTemplateId;
        sku.Sort = sort;
        sku.Status = status;
        sku.IsDefault = isDefault;
        sku.EquityCardPrice = equityCardPrice;
        // Returns a finished task; the method is asynchronous in form only, which lets CreateAsync
        // await it.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds count (negative takes away) to the SKU's stock; the SKU comes back unsaved. An unknown SKU, or
    /// stock that would fall below 0, throws.
    /// </summary>
    public async Task<GoodsSKU> UpdateStockAsync(Guid skuId, int count)
    {
        var sku = await _goodsSkuRepository.GetAsync(skuId);
        // Worked through with Stock 5: count -3 passes (5 + -3 = 2) and leaves 2; count -7 gives
        // -2, so the exception reports 5 in stock, not 7.
        if (sku.Stock + count < 0)
        {
            // Negating count turns the requested removal back into a positive amount for the
            // message.
            throw new BusinessException(message: $"SKU {sku.Code} has {sku.Stock} in stock, not {-count}.");
        }

        // Runs only after the check, so a refused request leaves Stock as it was loaded.
        sku.Stock += count;
        return sku;
    }

    /// <summary>
    /// Sets stock to an absolute value, where UpdateStockAsync adds a signed amount and refuses
    /// results below 0; no such check is made here.
    /// </summary>
    public Task UpdateSkuStockAsync(GoodsSKU sku, int stock)
    {
        sku.Stock = stock;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only CostPrice, leaving Price, MarketPrice and OriginalPrice as they were.
    /// </summary>
    public Task UpdateCostPriceAsync(GoodsSKU sku, decimal costPrice)
    {
        sku.CostPrice = costPrice;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only Title; Name, which UpdateAsync sets alongside it, stays.
    /// </summary>
    public Task UpdateTitleAsync(GoodsSKU sku, string title)
    {
        sku.Title = title;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces the whole Images string; Thumb is left as it was.
    /// </summary>
    public Task UpdateImagesAsync(GoodsSKU sku, string images)
    {
        sku.Images = images;
        return Task.CompletedTask;
    }
}
