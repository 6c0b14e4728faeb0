/*
 * Registers the object maps the shop's services use to turn entities, cache items and admin inputs
 * into DTOs and config objects. The constructor runs when the mapper configuration is built, so
 * every map is fixed from then on. Each lookup is chosen by the pair of source and destination
 * types the caller asks for. Most maps copy members whose names match. The explicit rules rename
 * timestamps, leave a member for the caller, inherit another map's rules, or parse columns stored
 * as JSON text. The distribution level's Config is parsed with the untyped
 * JsonConvert.DeserializeObject, so that DTO receives a JSON token tree rather than a typed
 * config. The string-to-price-list converter gives null for a null or empty string and parses
 * anything else; it applies to every string member mapped to a List<EquityCardPriceDto> in this
 * configuration.
 */
using AutoMapper;
using Newtonsoft.Json;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Coupon.Dto.Admin;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Site.User.Dtos;

namespace QuaviNia.XTime.Shop;

/// <summary>
/// The maps that the shop's app services ask ObjectMapper for.
/// </summary>
public class ShopApplicationAutoMapperProfile : Profile
{
    /// <summary>
    /// Several source types have more than one map here: Coupons has three, OrderGoods five and
    /// AfterSalesOrders four. Which one runs depends only on the destination type the caller names.
    /// </summary>
    public ShopApplicationAutoMapperProfile()
    {
        // The page DTO derives from the response DTO and adds no members, so both maps copy the
        // same fields, including CreateTime, which the entity carries under the same name.
        CreateMap<UserInvoiceTitles, UserInvoiceTitlesResponseDto>();
        CreateMap<UserInvoiceTitles, UserInvoiceTitlesPageResponseDto>();
        CreateMap<UserPoints, GetUserPointResponseDto>();
        // UserWithdrawalDto keeps the entity's own name CreationTime, so unlike the after-sales
        // maps it needs no renaming rule.
        CreateMap<UserWithdrawal, UserWithdrawalDto>();
        CreateMap<UserLoginProviders, UserLoginProvidersDto>();
        CreateMap<GoodsCollect, ShopGoodsCollectPageResponseDto>();
        CreateMap<Categories, CategoryDto>();
        // Inside this namespace a bare Goods resolves to the Goods namespace rather than to the
        // imported class, hence Goods.Goods; Marketing.Marketing and Supplier.Supplier below
        // follow the same rule.
        CreateMap<Goods.Goods, ShopGoodsListDto>();
        CreateMap<Coupons, GetShopCouponsPageResponseDto>();
        CreateMap<Coupons, GetShopCouponsResponseDto>();
        CreateMap<Coupons, GetShopCouponsByGoodsSkuResponseDto>();
        CreateMap<UserCoupons, GetUserShopCouponsResponseDto>();
        CreateMap<UserCoupons, GetUserCanUseShopCouponsResponseDto>();
        CreateMap<ActivityPage, GetShopActivityPageResponseDto>();
        CreateMap<MarketingConfig, ShopMarketingConfigDetailDto>();
        CreateMap<GroupSolitaire, Marketing.Dto.Admin.GetShopGroupSolitairePageResponseDto>();
        CreateMap<GroupSolitaire, Marketing.Dto.Admin.GetShopGroupSolitaireResponseDto>();
        CreateMap<Order.OrderGoods, ShopGroupSolitaireOrderGoods>();
        CreateMap<ProbabilityGames, GetProbabilityGamesPageResponseDto>();
        CreateMap<ProbabilityGames, GetInProgressProbabilityGamesResponseDto>();
        CreateMap<ProbabilityGamePrizes, PrizesDto>();
        CreateMap<ProbabilityGamePrizes, GamePrizesDto>();
        CreateMap<ProbabilityGameRecords, GetProbabilityGameRecordsPageResponseDto>();
        CreateMap<ProbabilityGameRecords, GetProbabilityGamesUserRecordsResponseDto>();
        CreateMap<Order.TotalOrders, Shop.Dto.ShopTotalOrderInfo>();
        CreateMap<Order.Orders, Shop.Dto.ShopOrderInfo>();
        CreateMap<Order.OrderGoods, Shop.Dto.ShopOrderGoodsDto>();
        CreateMap<Order.OrderAddresses, Shop.Dto.ShopOrderAddress>();
        CreateMap<UserCoupons, Shop.Dto.OrderCoupons>();
        CreateMap<Marketing.Marketing, Shop.Dto.ShopMarketing.ShopOrderGoodsMarketingDto>();
        CreateMap<Order.OrderGoodsReviews, Shop.Dto.ShopOrderGoodsReviews.ShopOrderGoodsReviewsPageResponseDto>();
        CreateMap<Order.OrderGoodsReviews, Shop.Dto.ShopOrderGoodsReviews.ShopOrderGoodsReviewsResponseDto>();
        CreateMap<Order.OrderGoods, Shop.Dto.ShopOrderGoodsReviews.ShopOrderGoodsNotReviewsPageResponseDto>();
        // ShopOrderGoodsReviews is skipped, so after mapping it keeps whatever the DTO itself
        // starts with until the caller sets it.
        CreateMap<Order.OrderGoods, Order.Dto.Admin.ShopOrderGoodsReviewsResponseDto>().ForMember(x => x.ShopOrderGoodsReviews, o => o.Ignore());
        CreateMap<Order.OrderGoodsReviews, Order.Dto.Admin.ShopOrderGoodsReviewsDto>();
        CreateMap<QuaviNia.XTime.Site.Common.LogisticsCompanies, Shop.Dto.Logistic.GetLogisticsPageResponseDto>();
        CreateMap<Order.TotalOrderInvoices, Shop.Dto.ShopTotalOrderInvoice.ShopTotalOrderInvoicePageResponseDto>();
        CreateMap<Order.TotalOrderInvoices, Shop.Dto.ShopTotalOrderInvoice.ShopTotalOrderInvoiceInfoResponseDto>();
        CreateMap<Order.TotalOrderInvoices, Order.Dto.Admin.ShopTotalOrderInvoicePageResponseDto>();
        CreateMap<Order.TotalOrderInvoices, Order.Dto.Admin.ShopTotalOrderInvoiceResponseDto>();
        CreateMap<Order.OrderGoods, Order.Dto.Admin.ShopOrderGoodsDto>();
        // IncludeBase makes this map take over every member rule of the map from Marketing to
        // Goods.Public.Dto.MarketingInfoDto, which therefore has to be registered in the same
        // configuration.
        CreateMap<Marketing.Marketing, Order.Dto.Admin.MarketingInfoDto>().IncludeBase<Marketing.Marketing, Goods.Public.Dto.MarketingInfoDto>();
        CreateMap<Order.AfterSalesOrders, Order.Dto.Admin.AfterSalesOrderInfo>();
        CreateMap<Order.OrderAddresses, Order.Dto.Admin.OrderAddressesDto>();
        CreateMap<Order.OrderLogistics, Order.Dto.Admin.OrderLogisticsDto>();
        // The entity's CreationTime lands in the DTO's CreateTime; because the names differ,
        // CreateTime would stay at its default without this rule. The next map and both admin
        // after-sales maps carry the same rule.
        CreateMap<Order.AfterSalesOrders, Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderPageResponseDto>().ForMember(x => x.CreateTime, o => o.MapFrom(m => m.CreationTime));
        CreateMap<Order.AfterSalesOrders, Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderResponseDto>().ForMember(x => x.CreateTime, o => o.MapFrom(m => m.CreationTime));
        CreateMap<Order.AfterSalesOrderGoods, Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderGood>();
        CreateMap<Order.AfterSalesOrderRecords, Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderRecords>();
        CreateMap<Supplier.Supplier, Shop.Dto.ShopAfterSalesOrder.SupplierResponseDto>();
        CreateMap<Order.AfterSalesOrders, Order.Dto.Admin.AfterSalesOrderPageResponseDto>().ForMember(x => x.CreateTime, o => o.MapFrom(m => m.CreationTime));
        CreateMap<Order.AfterSalesOrders, Order.Dto.Admin.AfterSalesOrderResponseDto>().ForMember(x => x.CreateTime, o => o.MapFrom(m => m.CreationTime));
        CreateMap<Order.AfterSalesOrderGoods, Order.Dto.Admin.AfterSalesOrderGood>();
        CreateMap<Order.AfterSalesOrderRecords, Order.Dto.Admin.AfterSalesOrderRecords>();
        CreateMap<Supplier.Supplier, Order.Dto.Admin.SupplierResponseDto>();
        CreateMap<Order.OrderAddresses, Order.Dto.Admin.ShopOrderAddress>();
        CreateMap<Order.AfterSalesOrderRefund, Order.Dto.Admin.AfterSalesOrderRefund>();
        CreateMap<Distribution.DistributionUserGroups, Distribution.DistributionGroupsUserDto>();
        CreateMap<Distribution.DistributionLevels, Distribution.Dto.Admin.GetDistributionLevelPageResponseDto>();
        // A level's rules are kept as JSON.
        CreateMap<Distribution.DistributionLevels, Distribution.Dto.Admin.GetDistributionLevelResponseDto>().ForMember(x => x.Config, o => o.MapFrom(m => JsonConvert.DeserializeObject(m.Config)));
        // Codes pass from entity to cache item and from cache item to DTO, so a DTO can be built
        // from a cached copy without loading the row.
        CreateMap<Distribution.DistributionUserCodes, Marketing.CacheItems.DistributionUserCodesCacheItems>();
        CreateMap<Marketing.CacheItems.DistributionUserCodesCacheItems, Distribution.Dto.DistributionUserCodesDto>();
        CreateMap<Distribution.DistributionUserRelationship, Distribution.Dto.DistributionUserRelationshipDto>();
        CreateMap<Marketing.CacheItems.Admin.EquityCardCacheItems, Marketing.Dto.Home.EquityCardsDto>();
        // These three run the other way, from admin request DTOs into the Marketing.Config types.
        CreateMap<Marketing.Dto.Admin.DistributionLevelConfigDto, Marketing.Config.DistributionLevelConfig>();
        CreateMap<Marketing.Dto.Admin.DistributionLevelCommissionConfigDto, Marketing.Config.DistributionLevelCommissionConfig>();
        CreateMap<Marketing.Dto.Admin.DistributionLevelConditionDto, Marketing.Config.DistributionLevelCondition>();
        CreateMap<Marketing.EquityCardDistributionGroups, Marketing.Dto.Admin.EquityCardDistributionGroupsResponseDto>();
        CreateMap<Marketing.EquityCardDistributionLevels, Marketing.Dto.EquityCardDistributionLevelDto>();
        // A card distributor level's rules are kept as JSON.
        CreateMap<Marketing.EquityCardDistributionLevels, Marketing.Dto.Admin.EquityCardDistributionLevelResponseDto>()
            .ForMember(x => x.Config, o => o.MapFrom(m => JsonHelper.Deserialize<Marketing.Dto.Admin.DistributionLevelConfigDto>(m.Config)));
        CreateMap<Marketing.EquityCardDistributionLevels, Marketing.Dto.Admin.EquityCardDistributionLevelsPageResponseDto>();
        CreateMap<Marketing.EquityCardDistributionUserCodes, Marketing.CacheItems.Admin.EquityCardDistributionUserCodesCacheItems>();
        CreateMap<Marketing.EquityCardDistributionUserCodes, Marketing.Dto.EquityCardDistributionUserCodesDto>();
        // Both code DTO types, the public one and the admin one, have a map from the entity and
        // one from its cache item, so either source yields them.
        CreateMap<Marketing.CacheItems.Admin.EquityCardDistributionUserCodesCacheItems, Marketing.Dto.EquityCardDistributionUserCodesDto>();
        CreateMap<Marketing.EquityCardDistributionUserCodes, Marketing.Dto.Admin.EquityCardDistributionUserCodesDto>();
        CreateMap<Marketing.CacheItems.Admin.EquityCardDistributionUserCodesCacheItems, Marketing.Dto.Admin.EquityCardDistributionUserCodesDto>();
        CreateMap<Marketing.EquityCardDistributionUserGroups, Marketing.Dto.Admin.EquityCardDistributionUserGroupsDto>();
        CreateMap<Marketing.EquityCardDistributionUserLevels, Marketing.Dto.EquityCardDistributionUserLevelsDto>();
        // What a card holder filled in is kept as JSON.
        CreateMap<Marketing.EquityCardRecords, Marketing.EquityCardRecordsDto>()
            .ForMember(x => x.Config, o => o.MapFrom(m => JsonHelper.Deserialize<Marketing.EquityCardConfigDto>(m.Config)));
        CreateMap<Marketing.EquityCardUserStatisticsInfo, Marketing.Dto.EquityCardUserStatisticsInfoDto>();
        CreateMap<Marketing.EquityCardDistributionUserRelationship, Marketing.Dto.EquityCardDistributionUserRelationshipDto>();
        // Like the marketing map above, this inherits the rules of the base GoodsInfo map, which
        // must be registered in the same configuration.
        CreateMap<Goods.GoodsInfo, Shop.Dto.PointsMall.GoodsInfoDto>().IncludeBase<Goods.GoodsInfo, Goods.Public.Dto.GoodsInfoDto>();
        CreateMap<Service.PointsMallActivity, Service.Dto.Admin.GetShopPointsMallActivityPageResponseDto>();
        CreateMap<Service.PointsMallActivity, Service.Dto.Admin.GetShopPointsMallActivityResponseDto>();
        CreateMap<Shop.SignInPrize, Shop.Dto.ShopSignIn.ShopSignInResponseDto>();
        // A sign-in rule's prizes are kept as JSON.
        CreateMap<Shop.SignInRules, Shop.Dto.ShopSignIn.SignInRules>()
            .ForMember(x => x.SignInPrizeConfig, o => o.MapFrom(m => JsonConvert.DeserializeObject<Config.SignInPrizeConfig>(m.SignInPrizeConfig)));
        // Inherits the previous map's rules, so this response DTO also gets SignInPrizeConfig
        // parsed from JSON instead of a copy of the text.
        CreateMap<Shop.SignInRules, Shop.Dto.ShopSignIn.GetSignInRulesResponseDto>().IncludeBase<Shop.SignInRules, Shop.Dto.ShopSignIn.SignInRules>();
        // Member-card prices are kept as a JSON array.
        CreateMap<string, List<EquityCardPriceDto>>().ConvertUsing(json => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(json));
    }
}
