/*
 * Serves the admin read side of marketing: a paged list of marketing tool configs, a paged list of
 * marketing activities with their statistics, and the full detail of one activity. Both paged
 * methods turn a 1-based page index into a skip count, always filter by site and channel code, and
 * add other filters only when the input supplies them. Both log any failure and rethrow it. The
 * detail method loads the activity first, then builds extra lists with separate queries keyed on
 * its Id.
 */
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.PermissionManagement;
using QuaviNia.XTime;
using QuaviNia.XTime.Shop;
using Volo.Abp.Caching;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.ShopSite.Shop;
using QuaviNia.XTime.Shop.Excel;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Administrators;
using Volo.Abp.Uow;
using System.Reflection;
using QuaviNia.XTime.Shop.Utilities;

namespace QuaviNia.XTime.Shop.Marketing;

public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
{
    /// <summary>
    /// 分页获取营销工具列表
    /// </summary>
    /// <returns></returns>
    public async Task<PagedResultDto<ShopMarketingConfigPageResponseDto>> GetPageMarketingConfigListAsync(ShopMarketingConfigPageRequestDto input)
    {
        // On success this empty result is replaced; if an exception occurs the method rethrows, so
        // this initial value is never returned.
        PagedResultDto<ShopMarketingConfigPageResponseDto> result = new PagedResultDto<ShopMarketingConfigPageResponseDto>();
        try
        {
            //筛选条件
            var queryParams = new PagedAndSortedResultRequestDto();
            // The page index is 1-based: PageIndex 3 with PageSize 20 gives skip 40. PageIndex 1
            // gives skip 0, and 0 or a negative index would give a negative skip, which is clamped
            // to 0 on the next line.
            queryParams.MaxResultCount = input.PageSize;
            int skipCount = (input.PageIndex - 1) * input.PageSize;
            queryParams.SkipCount = skipCount > 0 ? skipCount : 0;
            //查询构造
            var quary = (await _marketingConfigRepository.GetQueryableAsync())
                .Where(x => x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode)
                .WhereIf(!input.Keyword.IsNullOrEmpty(), x => x.Name.Contains(input.Keyword))
                .WhereIf(input.Type.HasValue && System.Enum.IsDefined(typeof(ShopMarketingType), input.Type), x => x.Type == input.Type);

            // PageBy applies the skip and take to the filtered query. The projection runs before
            // ToList, so only the selected columns are read.
            var responseData = quary.PageBy(queryParams).Select(x => new ShopMarketingConfigPageResponseDto()
            {
                Id = x.Id,
                Name = x.Name,
                Synopsis = x.Synopsis,
                ThumbImg = x.ThumbImg,
                Code = x.Code,
                Type = x.Type
            }).ToList();

            // The total is counted on the filtered query without paging, so it reports every
            // matching config, not just the ones on this page.
            var count = quary.Count();
            result = new PagedResultDto<ShopMarketingConfigPageResponseDto>(count, responseData);
        }
        catch (Exception ex)
        {
            // The error is logged here and then rethrown unchanged, so callers still see the
            // original exception and stack trace.
            _logger.LogError(ex, "分页获取营销工具列表出现异常！");
            throw;
        }

        return result;
    }

    /// <summary>
    /// 分页获取营销活动列表
    /// </summary>
    /// <returns></returns>
    public async Task<PagedResultDto<ShopMarketingPageResponseDto>> GetPageMarketingListAsync(ShopMarketingPageRequestDto input)
    {
        // Replaced on success; on failure the method rethrows, so this initial value is not
        // returned.
        PagedResultDto<ShopMarketingPageResponseDto> result = new PagedResultDto<ShopMarketingPageResponseDto>();
        try
        {
            //筛选条件
            var queryParams = new PagedAndSortedResultRequestDto();
            // Same 1-based page conversion as the config list: PageIndex 2 with PageSize 10 skips
            // 10, and any index below 1 clamps to skip 0.
            queryParams.MaxResultCount = input.PageSize;
            int skipCount = (input.PageIndex - 1) * input.PageSize;
            queryParams.SkipCount = skipCount > 0 ? skipCount : 0;
            //查询构造
            var quary = (await _marketingRepository.GetQueryableAsync())
                .Where(x => x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode)
                .WhereIf(!input.Keyword.IsNullOrEmpty(), x => x.Name.Contains(input.Keyword))
                .WhereIf(input.Type.HasValue && System.Enum.IsDefined(typeof(ShopMarketingType), input.Type), x => (int?)x.Type == input.Type)
                .WhereIf(input.Status.HasValue && System.Enum.IsDefined(typeof(ShopMarketingStatus), input.Status), x => x.Status == input.Status)
                .WhereIf(input.StartTimeStart.HasValue, x => x.StartTime >= input.StartTimeStart)
                .WhereIf(input.StartTimeEnd.HasValue, x => x.StartTime < input.StartTimeEnd)
                .WhereIf(input.EndTimeStart.HasValue, x => x.EndTime >= input.EndTimeStart)
                .WhereIf(input.EndTimeEnd.HasValue, x => x.EndTime < input.EndTimeEnd);

            // Only a query is obtained here; nothing runs against the database until the joined
            // query below is paged and materialized.
            var marketingStaticResult = (await _marketingStatisticRepository.GetQueryableAsync());

            // The from plus DefaultIfEmpty pattern makes a left join. An activity with no
            // statistic row whose UnitId is 0 still appears, with a null MarketingStatistic. If
            // several such rows matched one activity, that activity would appear once per row.
            var leftQuary = from x in quary
                            from a in marketingStaticResult.Where(p => x.Id == p.MarketingId && p.UnitId == 0).DefaultIfEmpty()
                            select new { Marketing = x, MarketingStatistic = a };

            // Every statistic field checks for null, so activities without a matching statistic
            // row report zeros instead of failing on the missing join side.
            var responseData = leftQuary.PageBy(queryParams).Select(x => new ShopMarketingPageResponseDto()
            {
                Id = x.Marketing.Id,
                Name = x.Marketing.Name,
                Synopsis = x.Marketing.Synopsis,
                ThumbImg = x.Marketing.ThumbImg,
                StartTime = x.Marketing.StartTime,
                EndTime = x.Marketing.EndTime,
                Type = x.Marketing.Type,
                Status = x.Marketing.Status,
                IsGiveIntegral = x.Marketing.IsGiveIntegral,
                IntegralMultiple = x.Marketing.IntegralMultiple,
                UseScope = x.Marketing.UseScope,
                IsAllowOtherMarketing = x.Marketing.IsAllowOtherMarketing,
                MarketingStatistic = new ShopActivityStatisticResponseDto()
                {
                    ClickCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.ClickCount,
                    UserCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.UserCount,
                    TransactionUserCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.TransactionUserCount,
                    OrderCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.OrderCount,
                    UnitCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.UnitCount,
                    OrderAmount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.OrderAmount,
                    OrderGoodsCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.OrderGoodsCount,
                    RefundCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.RefundCount,
                    RefundAmount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.RefundAmount,
                    RefundGoodsCount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.RefundGoodsCount,
                    DiscountAmount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.DiscountAmount,
                    FreeTransportAmount = x.MarketingStatistic == null ? 0 : x.MarketingStatistic.FreeTransportAmount
                }
            }).ToList();

            // The total comes from the unjoined activity query, so the statistic join has no
            // effect on it. The date filters above are half-open: StartTimeStart 1st and
            // StartTimeEnd 8th keep starts from the 1st up to but not including the 8th.
            var count = quary.Count();
            result = new PagedResultDto<ShopMarketingPageResponseDto>(count, responseData);
        }
        catch (Exception ex)
        {
            // Logs and rethrows, matching the config list's error handling.
            _logger.LogError(ex, "分页获取营销活动列表出现异常！");
            throw;
        }

        return result;
    }

    /// <summary>
    /// 获取营销活动详情
    /// </summary>
    /// <param name="id">营销活动Id</param>
    /// <returns></returns>
    public async Task<ShopMarketingDetailDto> GetMarketingDetailsAsync(Guid id)
    {
        // The repository GetAsync throws when no activity has this id, so the code below can
        // assume marketing is not null.
        var marketing = await _marketingRepository.GetAsync(id);

        // Reach standards are sorted by Money ascending, so tiers come out from the lowest
        // threshold up. Several entity fields are renamed in the DTOs, for example UnitCount
        // becomes GoodsCount and DiscountMoney becomes PayMoney. IsShowQuotePriceLabel is fixed to
        // false for every tier good.
        var result = new ShopMarketingDetailDto()
        {
            Id = marketing.Id,
            Name = marketing.Name,
            Synopsis = marketing.Synopsis,
            ThumbImg = marketing.ThumbImg,
            StartTime = marketing.StartTime,
            EndTime = marketing.EndTime,
            Type = marketing.Type,
            Status = marketing.Status,
            IsGiveIntegral = marketing.IsGiveIntegral,
            IntegralMultiple = marketing.IntegralMultiple,
            UseScope = marketing.UseScope,
            IsAllowOtherMarketing = marketing.IsAllowOtherMarketing,
            ReachStanders = marketing.ReachStanders.OrderBy(x => x.Money).Select(x => new ShopMarketingReachStanderDto()
            {
                Name = x.Name,
                Money = x.Money,
                GoodsCount = x.UnitCount,
                MaxPayMoney = x.MaxDiscountMoney,
                PayMoney = x.DiscountMoney,
                ReturnIntegral = x.IntegralValue,
                Goods = x.ActivityGoods.Select(p => new ShopMarketingReachStanderGoodsDto()
                {
                    Id = p.Id,
                    GoodsSkuId = p.GoodsSKUId,
                    GoodsSkuCode = p.GoodsSKUCode,
                    GoodsSkuName = p.GoodsSKUName,
                    GoodsSkuFullName = p.GoodsSKUFullName,
                    PropertiesKey = p.PropertiesKey,
                    Properties = p.Properties,
                    BarCode = p.BarCode,
                    GoodsCode = p.GoodsCode,
                    IsShowQuotePriceLabel = false,
                    MaxPayCount = p.MaxPayCount,
                    MaxPayCountType = p.MaxPayCountType,
                    MaxPayMoney = p.MaxDiscountMoney,
                    MaxPayRatio = p.MaxDiscountRatio,
                    PayMoney = p.DiscountMoney,
                    ReturnIntegral = p.IntegralValue,
                    PayRatio = p.DiscountRatio,
                    SalePrice = p.SalePrice,
                    ShopPrice = p.ShopPrice
                }).ToList()
            }).ToList(),
            ReachStanderType = marketing.ReachStanderType,
            OverlayLimitCount = marketing.OverlayLimitCount,
            OverlayLimitCountType = marketing.OverlayLimitCountType,
            GoodsFittingMaxCount = marketing.GoodsFittingMaxCount,
            IsCanUseNoPayExcGoods = marketing.IsCanUseNoPayExcGoods,
            ExcludeNoPayGoodsCount = marketing.ExcludeNoPayGoodsCount,
            IsAllowOverlayDisocunt = marketing.IsAllowOverlayDisocunt,
            LimitBuyType = marketing.LimitBuyType,
            LimitBuyCount = marketing.LimitBuyCount,
            BuyTimeScopeCount = marketing.BuyTimeScopeCount,
            IncTimeType = marketing.IncTimeType,
            IsToConfigPage = marketing.IsToConfigPage,
            IsAllowJoinByUtm = marketing.IsAllowJoinByUtm,
            JoinByUtmCode = marketing.JoinByUtmCode,
            IsAllowJoinByLink = marketing.IsAllowJoinByLink,
            JoinByLinkUrl = marketing.JoinByLinkUrl,
            IsAllowJoinByTitle = marketing.IsAllowJoinByTitle,
            JoinTitleName = marketing.JoinTitleName,
            IsAllowJoinByMQr = marketing.IsAllowJoinByMQr,
            MQrUrl = marketing.MQrUrl,
            IsAllowJoinByWxApplet = marketing.IsAllowJoinByWxApplet,
            WxPagePath = marketing.WxPagePath
        };

        //参与会员等级
        var user_levels = await _userLevelsRepository.GetQueryableAsync();
        // Both level sources are queries here; the join below runs as one query when Levels is
        // materialized.
        var mk_levels = await _marketingLevelsRepository.GetQueryableAsync();
        // Every user level is returned, highest Discount first, and joined to this activity's
        // level links. A level with no link gets a null MarketingLevel, so the list covers all
        // levels rather than only the selected ones.
        var leftQuary = from ul in user_levels
                        orderby ul.Discount descending
                        from ml in mk_levels.Where(p => ul.Id == p.UserLevelId && p.MarketingId == marketing.Id).DefaultIfEmpty()
                        select new { UserLevels = ul, MarketingLevel = ml };

        // IsCheck marks whether the level is linked to this activity. For example, with levels A,
        // B and C and only B linked, all three are returned and only B has IsCheck true.
        result.Levels= leftQuary.Select(x => new ShopMarketingLevelsDto()
        {
            UserLevelId = x.UserLevels.Id,
            Name = x.UserLevels.Name,
            IsCheck = x.MarketingLevel != null
        }).ToList();

        //促销商品
        var activityGoods = await _marketingActivityGoodsRepository.GetQueryableAsync();
        // The activity goods, SKU and goods queries are combined into one query and run together
        // by the ToList below.
        var sKUs = await _goodsSKURepository.GetQueryableAsync();
        var goods = await _goodsRepository.GetQueryableAsync();
        // These are inner joins, so an activity good whose SKU row, or whose SKU's goods row, is
        // missing is left out. Only rows with UnitId 0 for this activity are kept.
        var check_goods_quary =
            from a in activityGoods
            join s in sKUs on a.GoodsSKUId equals s.Id
            join g in goods on s.GoodsId equals g.Id
            where a.MarketingId == marketing.Id && a.UnitId == 0
            select new { ActivityGoods = a, GoodsSku = s, Goods = g };

        // A null goods thumbnail becomes an empty string, and publish state comes from the goods
        // row rather than from the SKU.
        var check_goods_result = check_goods_quary.Select(x => new ShopMarketingGoodsDto()
        {
            GoodsId = x.Goods.Id,
            GoodsName = x.Goods.Name,
            ThumbImg = x.Goods.ThumbImg ?? string.Empty,
            GoodsSkuId = x.GoodsSku.Id,
            GoodsSkuCode = x.GoodsSku.Code,
            GoodsSkuName = x.GoodsSku.Name,
            ShopPrice = x.GoodsSku.ShopPrice,
            SalePrice = x.GoodsSku.SalePrice,
            PropertiesKey = x.GoodsSku.PropertiesKey,
            Properties = x.GoodsSku.Properties,
            IsPublish = x.Goods.IsPublish
        }).ToList();
        // CheckGoods keeps the join order from the query; no sorting is applied.
        result.CheckGoods = check_goods_result;

        //互斥商品
        var mutex_goods_quary = leftQuary.Where(x => x.UserLevels.GoodsMutex != 0);
        // Reuses the level query built for Levels and keeps only levels whose GoodsMutex is
        // nonzero. The SKU fields are filled with empty values.
        var mutex_goods_result = mutex_goods_quary.Select(x => new ShopMarketingGoodsDto()
        {
            GoodsId = x.UserLevels.Id,
            GoodsName = x.UserLevels.Name,
            ThumbImg = String.Empty,
            GoodsSkuId = Guid.Empty,
            GoodsSkuCode = String.Empty,
            GoodsSkuName = String.Empty,
            ShopPrice = 0
        }).ToList();
        result.MutexGoods = mutex_goods_result;

        // Returns the detail DTO filled from the entity plus the Levels, CheckGoods and MutexGoods
        // lists.
        return result;
    }
}
