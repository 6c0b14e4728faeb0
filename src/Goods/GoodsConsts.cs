namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// The keys of goods' and SKUs' AdditionalInfo.
/// </summary>
public static class GoodsConsts
{
    public static class CommonGoods
    {
        /// <summary>
        /// How many one shopper may buy in a seckill or package promotion.
        /// </summary>
        public const string SecKillGoodsLimit = "SecKillGoodsLimit";
    }
}
