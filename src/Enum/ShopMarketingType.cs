namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The kind of a promotion (Marketing.Type).
/// </summary>
public enum ShopMarketingType
{
    /// <summary>No type: lists of promotions take every type.</summary>
    None = 0,

    /// <summary>限时折扣</summary>
    LimitedTimeDiscount = 1,

    /// <summary>限时折扣, the price set per specification.</summary>
    LimitedTimeDiscountContinuizedSpec = 2,

    /// <summary>第N件折扣</summary>
    NthDiscount = 3,

    /// <summary>满件折扣</summary>
    FullTermDiscount = 4,

    /// <summary>满减</summary>
    FullDiscount = 5,

    /// <summary>拼团</summary>
    GroupBy = 6,

    /// <summary>会员折扣升级</summary>
    VIPDiscountUpgrade = 7,

    /// <summary>限时抢购, sold from the promotion's own stock.</summary>
    FlashSale = 8,

    /// <summary>新品发售; reserved goods sell from the promotion's stock.</summary>
    CompletedGoods = 9,

    /// <summary>限时限购</summary>
    LimitedTimePurchase = 10,

    /// <summary>限量秒杀</summary>
    LimitSecondKill = 11,

    /// <summary>满赠</summary>
    FullGift = 12,

    /// <summary>加价购</summary>
    ExtraBuy = 13,

    /// <summary>新人礼</summary>
    NewUserExclusiveGift = 14,

    /// <summary>投诉有奖</summary>
    OrderComplaint = 15,

    /// <summary>买几送几</summary>
    BuySomeGoodsGetFree = 16,

    /// <summary>会员价, for the member levels of its config (JoinLevelType).</summary>
    ShopMembership = 17,

    /// <summary>组合套装, a price for a set of goods.</summary>
    PackagePrice = 18,

    /// <summary>积分兑换</summary>
    RedeemPoints = 19,

    /// <summary>收藏有礼</summary>
    收藏有礼 = 20,

    Group = GroupBy,

    GroupBuying = GroupBy,

    /// <summary>The extra-buy page's name: buying an add-on in exchange.</summary>
    Exchange = ExtraBuy,

    Seckill = LimitSecondKill,

    VipPrice = ShopMembership,

    Gift = FullGift,

    Discount = LimitedTimeDiscount,

    Limit = LimitedTimePurchase,

    FullAmountGift = FullGift,

    CombinationBuy = PackagePrice,

    SeckillActivity = LimitSecondKill,

    FullAmountReduce = FullDiscount,

    组合折扣 = PackagePrice,

    订单满增 = FullGift,

    订单满减 = FullDiscount,

    限时折扣 = LimitedTimeDiscount,

    团购活动 = GroupBy,

    满优惠活动 = FullTermDiscount
}
