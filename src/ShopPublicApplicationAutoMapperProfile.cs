/*
 * Defines the customer-facing AutoMapper maps for goods, SKU reviews, marketing activities, group
 * buys and activity pages; ShopApplicationModule loads them through AddMaps. Most maps copy
 * members by name. A few add computed members: shown sales totals add real and virtual counts, and
 * delimited strings go through StringToArray. Marketing configs are JSON strings that AfterMap
 * deserializes into a DTO type chosen by the marketing type. The two marketing switches are
 * identical, so a new marketing type or config shape has to be added to both for activity details
 * and goods page rows to map alike.
 */
using AutoMapper;
using QuaviNia.XTime.Common.Helper.ObjectHelp;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using QuaviNia.XTime.Shop.Order;
using System.Linq;

namespace QuaviNia.XTime.Shop
{
    public class ShopPublicApplicationAutoMapperProfile: Profile
    {
        /// <summary>
        /// Goods page rows show real plus virtual sales; for example, a SalesVolume of 120 and a
        /// VirtualSalesVolume of 30 map to 150.
        /// </summary>
        public ShopPublicApplicationAutoMapperProfile() 
        {
            #region 用户端
            // 商品
            CreateMap<Goods.Goods, GoodsPageResponseDto>()
                .ForMember(x => x.SalesVolume, opt => opt.MapFrom(model => model.SalesVolume + model.VirtualSalesVolume));
            // Thumb goes through StringToArray and then into a list. In the GoodsInfo map below,
            // each config value is copied by hand into a nested GoodsInfoConfigDto. Id comes from
            // GoodsId, ContentDetail from Content, and SaleNums adds VirtualSaleNums, so 40 sold
            // plus 10 virtual show as 50.
            CreateMap<Goods.Goods, GoodsDetailDto>()
                .ForMember(x => x.Thumb, opt => opt.MapFrom(model => ObjectHelper.StringToArray(model.Thumb).ToList()));
            // 商品详情
            CreateMap<Goods.GoodsInfo, GoodsInfoDto>().ForMember(x => x.Config, opt => opt.MapFrom(model => new GoodsInfoConfigDto
            {
                AllowComment = model.AllowComment,
                CommentCount = model.CommentCount,
                CommentPoints = model.CommentPoints,
                CommissionMoney = model.CommissionMoney,
                ContentDetail = model.Content,
                CostPrice = model.CostPrice,
                Deduct = model.Deduct,
                GoodsAttribute = model.GoodsAttribute,
                GoodsNumber = model.GoodsNumber,
                GoodsPostage = model.GoodsPostage,
                GoodsPrice = model.GoodsPrice,
                GoodsSpec = model.GoodsSpec,
                GoodsType = model.GoodsType,
                HideGoodsStock = model.HideGoodsStock,
                HideGoodsVirtualSalesCount = model.HideGoodsVirtualSalesCount,
                Id = model.GoodsId,
                IsApproved = model.IsApproved,
                IsBestGoods = model.IsBestGoods,
                IsDel = model.IsDel,
                IsForbidSale = model.IsForbidSale,
                IsFreeShipping = model.IsFreeShipping,
                IsHomeShow = model.IsHomeShow,
                IsMarketable = model.IsMarketable,
                IsNew = model.IsNew,
                IsVirtual = model.IsVirtual,
                Quantity = model.Quantity,
                RealPrice = model.RealPrice,
                SaleNums = model.SaleNums + model.VirtualSaleNums,
                Score = model.Score,
                ShopId = model.ShopId
            }));
            // SKUs map by member name. The review map after it lists members by destination and
            // converts the Images string with StringToArray.
            CreateMap<GoodsSKU, GoodsDetailSKUDto>();
            // sku评论
            CreateMap<OrderGoodsReviews, ShopGoodsSkuReviewsDto>(MemberList.Destination)
                .ForMember(x=>x.Images,opt=>opt.MapFrom(model=>ObjectHelper.StringToArray(model.Images)));
            #endregion
            #region 营销
            // 营销活动
            CreateMap<Marketing.Marketing, MarketingInfoDto>()
                .ForMember(x => x.LevelIds, opt => opt.MapFrom(model => ObjectHelper.StringToArray(model.LevelIds)))
                .AfterMap((marketing, dto) =>
                {
                    // AfterMap runs after the member maps, so the fields set here replace any
                    // by-name values. The Config JSON takes a different shape for each Type, and
                    // an unlisted type leaves these fields as member mapping set them. LevelIds is
                    // split with StringToArray before this runs.
                    switch (marketing.Type)
                    {
                        // Both limited-time types read the same TimeLimitConfigDto shape.
                        case ShopMarketingType.LimitedTimeDiscount:
                        case ShopMarketingType.LimitedTimeDiscountContinuizedSpec:
                            dto.MarketingConfig = JsonHelper.Deserialize<TimeLimitConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.NthDiscount:
                            dto.MarketingConfig = JsonHelper.Deserialize<NthDiscountConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.FullTermDiscount:
                            dto.MarketingConfig = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config);
                            // The same Config text is parsed as ShopMarketingFullDiscountConfigDto
                            // for the whole config. Its DiscountConfigs, FullDiscountType and
                            // FullDiscountUnitType are then also copied into the DTO's top-level
                            // members.
                            dto.MarketingDiscountConfig = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).DiscountConfigs;
                            dto.FullDiscountType = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).FullDiscountType;
                            dto.FullDiscountUnitType = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).FullDiscountUnitType;
                            break;
                        case ShopMarketingType.GroupBy:
                            dto.MarketingConfig = JsonHelper.Deserialize<GroupByConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.VIPDiscountUpgrade:
                            dto.MarketingConfig = JsonHelper.Deserialize<ShopMarketingGroupByConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.FullDiscount:
                            // For FullDiscount, Config is a bare JSON list of tiers, so only
                            // MarketingDiscountConfig is filled and MarketingConfig is not set
                            // here.
                            dto.MarketingDiscountConfig = JsonHelper.Deserialize<System.Collections.Generic.List<FullDiscountConfigDto>>(marketing.Config);
                            break;
                        default:
                            break;
                    }
                });
            // EquityCardPrice is filled from EquityCardPriceList. The lambda's "marketing" is the
            // source page row, and its MarketingType and Config drive the same switch as above.
            CreateMap<ShopGoodsPageResponseDto, GoodsPageResponseDto>()
                .ForMember(x => x.EquityCardPrice, opt => opt.MapFrom(model => model.EquityCardPriceList))
                .AfterMap((marketing, dto) =>
                {
                    switch (marketing.MarketingType)
                    {
                        case ShopMarketingType.LimitedTimeDiscount:
                        case ShopMarketingType.LimitedTimeDiscountContinuizedSpec:
                            dto.MarketingConfig = JsonHelper.Deserialize<TimeLimitConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.NthDiscount:
                            dto.MarketingConfig = JsonHelper.Deserialize<NthDiscountConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.FullTermDiscount:
                            dto.MarketingConfig = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config);
                            dto.MarketingDiscountConfig = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).DiscountConfigs;
                            dto.FullDiscountType = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).FullDiscountType;
                            dto.FullDiscountUnitType = JsonHelper.Deserialize<ShopMarketingFullDiscountConfigDto>(marketing.Config).FullDiscountUnitType;
                            break;
                        case ShopMarketingType.GroupBy:
                            dto.MarketingConfig = JsonHelper.Deserialize<GroupByConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.VIPDiscountUpgrade:
                            dto.MarketingConfig = JsonHelper.Deserialize<ShopMarketingGroupByConfigDto>(marketing.Config);
                            break;
                        case ShopMarketingType.FullDiscount:
                            dto.MarketingDiscountConfig = JsonHelper.Deserialize<System.Collections.Generic.List<FullDiscountConfigDto>>(marketing.Config);
                            break;
                        default:
                            break;
                    }
                });
            // 营销详情
            CreateMap<MarketingActivityGoods, MarketingGoodsDetailDto>();
            // 营销活动
            CreateMap<Marketing.Marketing, Marketing.Dto.Public.GetShopMarketingListResponseDto>();
            // 拼团拆分业务
            CreateMap<MarketingGroupBuy, Marketing.Dto.Public.GetShopMarketingGroupBuyPageResponseDto>();
            // Group buys map by name to both the page DTO and the single-record DTO, and activity
            // pages likewise map with no conversions.
            CreateMap<MarketingGroupBuy, Marketing.Dto.Public.GetShopMarketingGroupBuyResponseDto>();
            // 活动专题
            CreateMap<ActivityPage, GetShopActivityPageInfoResponseDto>();
            #endregion
        }
    }
}
