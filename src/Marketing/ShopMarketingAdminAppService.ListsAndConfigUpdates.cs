/*
 * Serves the admin side of promotions with two paged lists and three editors that rewrite a
 * promotion's rules. The lists join promotions with statistics or with goods and SKUs. They filter
 * by site, channel, type, keyword and a status computed from the current time and the Enabled or
 * Disabled flag, sort newest first, take one page and count the whole filtered set; on any error
 * they log it and return an empty page. The editors take the site and channel from the user, load
 * the promotion, check its times and call the shared UpdateAsync(id, input). They then replace the
 * promotion's condition rows or gift coupon records, and log and rethrow any error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Dtos.Common;
using QuaviNia.XTime.Shop.Marketing.Extensions;

namespace QuaviNia.XTime.Shop.Marketing
{
    [Authorize]
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
        // 分页获取营销活动列表
        public async Task<PagedResultDto<ShopMarketingPageResponseDto>> GetListAsync(ShopMarketingPageRequestDto input)
        {
            // Stays the default, empty page until the query succeeds, so a caught exception
            // returns no items and a zero total.
            var resultDto = new PagedResultDto<ShopMarketingPageResponseDto>();

            try
            {
                // 分页对象
                var page = new PagedAndSortedResultRequestDto();
                page.MaxResultCount = input.PageSize;
                // PageIndex is one-based. Index 1 with size 20 skips 0 rows and index 3 skips 40.
                // Index 0 or below gives a negative skip, which the next line clamps to 0, so it
                // returns the first page.
                var skipCount = (input.PageIndex - 1) * input.PageSize;
                skipCount = skipCount > 0 ? skipCount : 0;
                page.SkipCount = skipCount;

                // 查询营销活动列表
                var dataList = await _marketingRepository.GetQueryableAsync();

                // The GroupJoin with DefaultIfEmpty that follows is a left join: a promotion with
                // no statistic row still appears, with null counts, and one with two statistic
                // rows would appear twice. Site, channel and type must match exactly, with Type
                // compared as an int. The keyword filter applies only when a keyword is given, as
                // a substring match on Title.
                var dataStaticList = await _marketingStatisticRepository.GetQueryableAsync();

                // 左链接统计表
                var pageQueryable = dataList.GroupJoin(
                    dataStaticList,
                    marketing => marketing.Id,
                    statistic => statistic.MarketingId,
                    (marketing, sm) => new { marketing, sm }
                )
                .SelectMany(
                    x => x.sm.DefaultIfEmpty(),
                    (x, smm) => new { Marketing = x.marketing, Statistic = smm }
                )
                .Where(x => x.Marketing.SiteCode == input.SiteCode &&
                    x.Marketing.ChannelCode == input.ChannelCode &&
                    (int)x.Marketing.Type == (int)input.Type)
                .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Marketing.Title.Contains(input.Keyword));

                // 重置状态参数
                if (input.Status.HasValue)
                {
                    // The status filter repeats, in the query, the same conditions the projection
                    // below uses to label each row, so filtering by a status returns rows labelled
                    // with that status.
                    var status = input.Status;
                    switch (status)
                    {
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Active: // 进行中
                            // Active means started, not yet ended and Enabled. A promotion that
                            // started yesterday and ends tomorrow matches when Enabled; the same
                            // times with Disabled do not.
                            pageQueryable = pageQueryable.Where(x => x.Marketing.StartTime <= DateTime.Now && x.Marketing.EndTime >= DateTime.Now && (int)x.Marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Pending: // 未开始
                            // Pending is Enabled with a start still in the future.
                            pageQueryable = pageQueryable.Where(x => x.Marketing.StartTime > DateTime.Now && x.Marketing.EndTime > DateTime.Now && (int)x.Marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Expired: // 过期
                            // Expired is Enabled with both the start and the end already past.
                            pageQueryable = pageQueryable.Where(x => x.Marketing.StartTime < DateTime.Now && x.Marketing.EndTime < DateTime.Now && (int)x.Marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Stop: // 暂停
                            // Stop depends only on the Disabled flag, so a paused promotion
                            // matches whatever its times are.
                            pageQueryable = pageQueryable.Where(x => (int)x.Marketing.Status == (int)QuaviNia.XTime.Enum.Status.Disabled);
                            break;
                        // Any other status value adds no filter, so rows of every status are
                        // returned.
                        default:
                            break;
                    }
                }

                // 对查询对象排序并分页
                var dataPage = pageQueryable.OrderByDescending(x => x.Marketing.CreationTime).PageBy(page).ToList();

                // Projects the page in memory after ToList, recomputing each status against
                // DateTime.Now at this point. A row that fits none of the cases gets a null
                // status, for example an Enabled promotion whose start is in the future but whose
                // end is already past, or one that is neither Enabled nor Disabled. The statistic
                // fields are null when the left join found no row.
                var list = dataPage.Select(x => new ShopMarketingPageResponseDto
                {
                    Id = x.Marketing.Id,
                    Title = x.Marketing.Title,
                    StartTime = x.Marketing.StartTime,
                    EndTime = x.Marketing.EndTime,
                    Type = x.Marketing.Type,
                    NumberOfOrders = x.Statistic?.NumberOfOrders,
                    NumberOfParticipants = x.Statistic?.NumberOfParticipants,
                    PaymentAmount = x.Statistic?.PaymentAmount,
                    NumberOfShares = x.Statistic?.NumberOfShares,
                    NumberOfViews = x.Statistic?.NumberOfViews,
                    Status = x.Marketing.StartTime <= DateTime.Now && x.Marketing.EndTime >= DateTime.Now && x.Marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Active :
                         x.Marketing.StartTime > DateTime.Now && x.Marketing.EndTime > DateTime.Now && x.Marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Pending :
                         x.Marketing.StartTime < DateTime.Now && x.Marketing.EndTime < DateTime.Now && x.Marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Expired :
                         x.Marketing.Status == QuaviNia.XTime.Enum.Status.Disabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Stop : null,
                }).ToList();

                // 数据总条数
                var total = pageQueryable.Count();
                // The total comes from a second query over the whole filtered set rather than the
                // page, so it is the number of matching rows across all pages.
                resultDto = new PagedResultDto<ShopMarketingPageResponseDto>(total, list);
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so the caller receives the empty page
                // built at the start.
                _logger.LogError(ex, "分页获取营销活动列表异常！");
            }

            return resultDto;
        }


        // 分页获取营销套餐活动列表
        public async Task<PagedResultDto<MarketingGoodsSkuPageResponseDto>> GetSkuListAsync(MarketingGoodsPageRequestDto input)
        {
            // As in GetListAsync, this empty page is returned if anything below throws.
            var resultDto = new PagedResultDto<MarketingGoodsSkuPageResponseDto>();

            try
            {
                // 分页对象
                var page = new PagedAndSortedResultRequestDto();
                page.MaxResultCount = input.PageSize;
                // Uses the same one-based paging, with negative skips clamped to 0.
                var skipCount = (input.PageIndex - 1) * input.PageSize;
                skipCount = skipCount > 0 ? skipCount : 0;
                page.SkipCount = skipCount;

                // 查询营销活动列表
                var dataList = await _marketingRepository.GetQueryableAsync();

                // 查询营销活动商品列表
                var dataGoodsList = await _marketingActivityGoodsRepository.GetQueryableAsync();

                // 查询商品列表
                var dataGoodList = await _goodsRepository.GetQueryableAsync();

                // 查询商品规格列表
                var dataSkuList = await _goodsSkuRepository.GetQueryableAsync();




                // 左链接统计表
                var pageQueryable = dataList
                    // 活动商品
                    .Join(dataGoodsList,
                        marketing => marketing.Id,
                        goods => goods.ActivityId,
                        (marketing, goods) => new { marketing, goods })
                    // 链接商品
                    .Join(dataGoodList,
                        m => m.goods.GoodsId,
                        g => g.Id,
                        (m, g) => new { m.marketing, m.goods, g })
                    // 链接规格
                    .Join(dataSkuList,
                        x => x.goods.GoodsSpecId,
                        s => s.Id,
                        (x, s) => new { x.marketing, x.goods, g = x.g, spec = s })
                    .Where(x => x.marketing.SiteCode == input.SiteCode &&
                        x.marketing.ChannelCode == input.ChannelCode &&
                        (int)x.marketing.Type == (int)QuaviNia.XTime.Shop.Enum.ShopMarketingType.Combo &&
                        (!string.IsNullOrEmpty(input.Keyword) ? x.g.Title.Contains(input.Keyword) : true));

                // 重置状态参数
                if (input.Status.HasValue)
                {
                    // The status filter is identical to the one in GetListAsync. It is applied
                    // after the inner joins, which keep only Combo promotions of the site and
                    // channel and match the keyword against the goods title rather than the
                    // promotion title.
                    var status = input.Status;
                    switch (status)
                    {
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Active: // 进行中
                            pageQueryable = pageQueryable.Where(x => x.marketing.StartTime <= DateTime.Now && x.marketing.EndTime >= DateTime.Now && (int)x.marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Pending: // 未开始
                            pageQueryable = pageQueryable.Where(x => x.marketing.StartTime > DateTime.Now && x.marketing.EndTime > DateTime.Now && (int)x.marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Expired: // 过期
                            pageQueryable = pageQueryable.Where(x => x.marketing.StartTime < DateTime.Now && x.marketing.EndTime < DateTime.Now && (int)x.marketing.Status == (int)QuaviNia.XTime.Enum.Status.Enabled);
                            break;
                        case QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Stop: // 暂停
                            pageQueryable = pageQueryable.Where(x => (int)x.marketing.Status == (int)QuaviNia.XTime.Enum.Status.Disabled);
                            break;
                        default:
                            break;
                    }
                }

                // 对查询对象排序并分页
                var dataPage = pageQueryable.OrderByDescending(x => x.marketing.CreationTime)?.PageBy(page)?.ToList();

                // Because the joins are inner joins, a promotion appears once for each goods row
                // whose goods and SKU both exist, and not at all without them, so several rows can
                // share one promotion Id. Title is the goods title and SkuName is the SKU name.
                // The statistic fields are fixed at zero, and the status is computed as in
                // GetListAsync.
                var list = dataPage?.Select(x => new MarketingGoodsSkuPageResponseDto
                {
                    Id = x.marketing.Id,
                    Title = x.g.Title,
                    SkuName = x.spec.Name,
                    StartTime = x.marketing.StartTime,
                    EndTime = x.marketing.EndTime,
                    Type = x.marketing.Type,
                    NumberOfOrders = 0,
                    NumberOfParticipants = 0,
                    PaymentAmount = 0,
                    NumberOfShares = 0,
                    NumberOfViews = 0,
                    Status = x.marketing.StartTime <= DateTime.Now && x.marketing.EndTime >= DateTime.Now && x.marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Active :
                         x.marketing.StartTime > DateTime.Now && x.marketing.EndTime > DateTime.Now && x.marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Pending :
                         x.marketing.StartTime < DateTime.Now && x.marketing.EndTime < DateTime.Now && x.marketing.Status == QuaviNia.XTime.Enum.Status.Enabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Expired :
                         x.marketing.Status == QuaviNia.XTime.Enum.Status.Disabled ? QuaviNia.XTime.Shop.Enum.ShopMarketingStatus.Stop : null,
                }).ToList();

                // 数据总条数
                var total = pageQueryable.Count();
                // The total counts joined rows across all pages, so it counts goods and SKU rows
                // rather than distinct promotions. List already implements IReadOnlyList, so the
                // cast creates no new list.
                resultDto = new PagedResultDto<MarketingGoodsSkuPageResponseDto>(total, (IReadOnlyList<MarketingGoodsSkuPageResponseDto>)list);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, as in GetListAsync.
                _logger.LogError(ex, "分页获取营销套餐活动列表异常！");
            }

            return resultDto;
        }

        // 编辑营销配置（满减、满折）
        public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateMarketingConfigAsync(Guid id, ShopMarketingConfigUpdateDto input)
        {
            // Every early return sets IsCreated to false with a message; only a run through to the
            // end sets it to true.
            var resultDto = new ShopMarketingConfigCreateUpdateResponseDto();

            try
            {
                // 查询当前用户站点信息
                var user = await _XTimeUserRepository.FindAsync(x => x.Id == input.UserId);
                // When the user is found, their site and channel codes replace whatever the input
                // carried, so the promotion is looked up within the user's own site and channel.
                // An unknown user leaves the input's codes in place.
                if (user != null)
                {
                    input.ChannelCode = user.ChannelCode;
                    input.SiteCode = user.SiteCode;
                }

                // 查询活动
                var marketingData = await _marketingRepository.FindAsync(x => x.Id == id && x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode);
                // The lookup needs id, site and channel to match together, so a promotion of
                // another site or channel is reported as missing rather than edited. The stored
                // type is not checked here.
                if (marketingData == null)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "活动配置不存在！";
                    return resultDto;
                }


                // 满减、满折参数时间判断，活动时间类型必填
                if (input.Type == QuaviNia.XTime.Shop.Enum.ShopMarketingType.Reduction ||
                    input.Type == QuaviNia.XTime.Shop.Enum.ShopMarketingType.Discount)
                {
                    // Reduction and Discount need both times; any other input type skips this
                    // block and both checks in it.
                    if (input.StartTime == null || input.EndTime == null)
                    {
                        resultDto.IsCreated = false;
                        resultDto.Message = "活动时间类型为指定时间时，开始时间和结束时间必填！";
                        return resultDto;
                    }
                    // Equal times fail too: a start and end of 10:00 are rejected, while 10:00 to
                    // 10:01 passes.
                    if (input.StartTime >= input.EndTime)
                    {
                        resultDto.IsCreated = false;
                        resultDto.Message = "活动开始时间必须小于活动结束时间！";
                        return resultDto;
                    }
                }

                // 只有满赠活动分发方式
                if (input.Type == QuaviNia.XTime.Shop.Enum.ShopMarketingType.FullGift)
                {
                    // OpenType is set on the loaded entity before UpdateAsync runs, and the type
                    // tested is the one in the input, not the stored one.
                    marketingData.OpenType = QuaviNia.XTime.Shop.Enum.OpenType.Assign;
                }

                // 赋值当前编辑的活动主键id
                input.MarketingId = marketingData.Id;

                // 编辑活动
                var resultB = await UpdateAsync(id, input);
                // UpdateAsync(id, input) receives the input with MarketingId set and, if the user
                // was found, with the user's codes. A false result stops here, before any
                // condition rows are touched.
                if (!resultB)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "编辑活动配置异常！";
                    return resultDto;
                }


                // 首先清除该活动的商品设置
                var dataList = await _marketingConditionRepository.FindListAsync(x => x.ActiveId == marketingData.Id);
                // All old condition rows are removed, and only after the promotion update has
                // succeeded, so the goods sent next are the complete new set.
                if (!dataList.IsNullOrEmpty())
                {
                    await _marketingConditionRepository.DeleteManyAsync(dataList);
                }

                // 新增商品设置
                if (!input.ZyGoods.IsNullOrEmpty())
                {
                    // Reached only when there is at least one goods entry; a null or empty ZyGoods
                    // skips this and leaves the promotion with no condition rows.
                    var addRangeGoodsList = new List<ShopMarketingCondition>();

                    input.ZyGoods.ForEach(item =>
                    {
                        var zyGoodsActivityInfo = new ShopMarketingCondition();
                        zyGoodsActivityInfo.ActiveId = marketingData.Id;
                        zyGoodsActivityInfo.QualificationType = QuaviNia.XTime.Shop.Enum.ShopQualificationType.AppointGoods;
                        // Each entry becomes one row, with the goods id stored in GoodsCatId under
                        // the AppointGoods qualification type and the Forever time type. A goods
                        // id sent twice gives two rows.
                        zyGoodsActivityInfo.GoodsCatId = item.GoodsId;
                        zyGoodsActivityInfo.QualificationTimeType = QuaviNia.XTime.Shop.Enum.QualificationTimeType.Forever;

                        // Site, channel and the creator and modifier names and ids are copied from
                        // the promotion, not from the current user.
                        zyGoodsActivityInfo.SiteCode = marketingData.SiteCode;
                        zyGoodsActivityInfo.ChannelCode = marketingData.ChannelCode;
                        zyGoodsActivityInfo.CreatorUserName = marketingData.CreatorUserName;
                        zyGoodsActivityInfo.CreatorUserId = marketingData.CreatorUserId;
                        zyGoodsActivityInfo.LastModifierUserName = marketingData.LastModifierUserName;
                        zyGoodsActivityInfo.LastModifierUserId = marketingData.LastModifierUserId;

                        addRangeGoodsList.Add(zyGoodsActivityInfo);
                    });

                    // 批量新增商品设置
                    await _marketingConditionRepository.InsertManyAsync(addRangeGoodsList);
                }

                // Reached only after the update, the deletion and the insertion have all
                // completed.
                resultDto.IsCreated = true;
                resultDto.Message = "配置成功！";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "编辑营销配置（满减、满折）！");
                // Unlike the list methods, the editors log and rethrow errors, so the caller sees
                // the exception instead of a result.
                throw;
            }

            return resultDto;
        }

        // 编辑营销配置（满赠）
        public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateGiftAsync(Guid id, ShopMarketingConfigUpdateDto input)
        {
            var resultDto = new ShopMarketingConfigCreateUpdateResponseDto();

            try
            {
                // 查询当前用户站点信息
                var user = await _XTimeUserRepository.FindAsync(x => x.Id == input.UserId);
                // Applies the same user-based override of site and channel as
                // UpdateMarketingConfigAsync.
                if (user != null)
                {
                    input.ChannelCode = user.ChannelCode;
                    input.SiteCode = user.SiteCode;
                }

                // 查询活动数据
                var marketingData = await _marketingRepository.FindAsync(x => x.Id == id && x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode);
                // A promotion that exists but is not FullGift gets the same not-found message as a
                // missing one.
                if (marketingData == null || marketingData.Type != QuaviNia.XTime.Shop.Enum.ShopMarketingType.FullGift)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "活动配置不存在！";
                    return resultDto;
                }

                // 赋值当前编辑的活动主键id
                input.MarketingId = marketingData.Id;

                // 编辑活动
                var resultB = await UpdateAsync(id, input);
                // No time check runs before UpdateAsync here; the input times are used as they are
                // for the coupon records below.
                if (!resultB)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "编辑活动配置异常！";
                    return resultDto;
                }

                // 只有满赠活动分发方式
                if (input.Type == QuaviNia.XTime.Shop.Enum.ShopMarketingType.FullGift)
                {
                    // This runs after UpdateAsync, and it tests input.Type rather than the stored
                    // type already checked above.
                    marketingData.OpenType = QuaviNia.XTime.Shop.Enum.OpenType.Assign;
                }

                // 首先清除该活动的满赠优惠券
                var dataList = await _marketingGetCouponRecordRepository.FindListAsync(x => x.ActiveId == marketingData.Id && x.Type == QuaviNia.XTime.Enum.CouponType.MarketingFullGift);
                // Only this promotion's coupon records of type MarketingFullGift are removed;
                // records of other coupon types stay.
                if (!dataList.IsNullOrEmpty())
                {
                    await _marketingGetCouponRecordRepository.DeleteManyAsync(dataList);
                }

                // 新增满赠优惠券
                if (!input.ZyCoupons.IsNullOrEmpty())
                {
                    var addRangeList = new List<QuaviNia.XTime.Shop.Marketing.MarketingGetCouponRecord>();

                    // Each coupon entry becomes one record carrying the promotion id, the
                    // full-gift type, the coupon template and the input's time window. Site,
                    // channel and creator details are copied from the promotion.
                    input.ZyCoupons.ForEach(item =>
                    {
                        var zyGoodsActivityInfo = new QuaviNia.XTime.Shop.Marketing.MarketingGetCouponRecord();
                        zyGoodsActivityInfo.ActiveId = marketingData.Id;
                        zyGoodsActivityInfo.Type = QuaviNia.XTime.Enum.CouponType.MarketingFullGift;
                        // Convert.ToDateTime turns a missing time into DateTime.MinValue instead
                        // of throwing.
                        zyGoodsActivityInfo.StartTime = Convert.ToDateTime(input.StartTime);
                        zyGoodsActivityInfo.EndTime = Convert.ToDateTime(input.EndTime);
                        zyGoodsActivityInfo.CouponTemplateId = item.CouponTemplateId;

                        zyGoodsActivityInfo.SiteCode = marketingData.SiteCode;
                        zyGoodsActivityInfo.ChannelCode = marketingData.ChannelCode;
                        zyGoodsActivityInfo.CreatorUserName = marketingData.CreatorUserName;
                        zyGoodsActivityInfo.CreatorUserId = marketingData.CreatorUserId;
                        zyGoodsActivityInfo.LastModifierUserName = marketingData.LastModifierUserName;
                        zyGoodsActivityInfo.LastModifierUserId = marketingData.LastModifierUserId;

                        addRangeList.Add(zyGoodsActivityInfo);
                    });

                    // 批量新增满赠优惠券
                    await _marketingGetCouponRecordRepository.InsertManyAsync(addRangeList);
                }

                resultDto.IsCreated = true;
                resultDto.Message = "配置成功！";

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "编辑营销配置（满赠）！");
                // The error is logged and rethrown, as in the other editors.
                throw;
            }

            return resultDto;
        }

        // 编辑营销配置（秒杀）
        public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateSecKillAsync(Guid id, ShopMarketingConfigUpdateDto input)
        {
            var resultDto = new ShopMarketingConfigCreateUpdateResponseDto();

            try
            {
                // 查询当前用户站点信息
                var user = await _XTimeUserRepository.FindAsync(x => x.Id == input.UserId);
                // Applies the same site and channel override from the user as the other editors.
                if (user != null)
                {
                    input.ChannelCode = user.ChannelCode;
                    input.SiteCode = user.SiteCode;
                }

                // 查询活动
                var marketingData = await _marketingRepository.FindAsync(x => x.Id == id && x.SiteCode == input.SiteCode && x.ChannelCode == input.ChannelCode);
                // Only a stored SeckillGiveaway promotion can be edited here; any other type reads
                // as not found.
                if (marketingData == null || marketingData.Type != QuaviNia.XTime.Shop.Enum.ShopMarketingType.SeckillGiveaway)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "活动配置不存在！";
                    return resultDto;
                }


                // 秒杀、赠品参数时间判断，活动时间类型必填
                if (input.Type == QuaviNia.XTime.Shop.Enum.ShopMarketingType.SeckillGiveaway)
                {
                    // These checks run only when input.Type is also SeckillGiveaway, so an input
                    // with another type skips both, even though the stored promotion passed the
                    // type check above.
                    if (input.StartTime == null || input.EndTime == null)
                    {
                        resultDto.IsCreated = false;
                        resultDto.Message = "活动时间类型为指定时间时，开始时间和结束时间必填！";
                        return resultDto;
                    }
                    // As in UpdateMarketingConfigAsync, equal start and end times are rejected.
                    if (input.StartTime >= input.EndTime)
                    {
                        resultDto.IsCreated = false;
                        resultDto.Message = "活动开始时间必须小于活动结束时间！";
                        return resultDto;
                    }
                }

                // 赋值当前编辑的活动主键id
                input.MarketingId = marketingData.Id;

                // 编辑活动
                var resultB = await UpdateAsync(id, input);
                if (!resultB)
                {
                    resultDto.IsCreated = false;
                    resultDto.Message = "编辑活动配置异常！";
                    return resultDto;
                }


                // 首先清除该活动的秒杀商品
                var dataList = await _marketingConditionRepository.FindListAsync(x => x.ActiveId == marketingData.Id);
                // Every condition row of the promotion is deleted, not only seckill ones, since
                // the filter is the promotion id alone.
                if (!dataList.IsNullOrEmpty())
                {
                    await _marketingConditionRepository.DeleteManyAsync(dataList);
                }

                // 新增秒杀商品
                if (!input.ZyGoods.IsNullOrEmpty())
                {
                    var addRangeGoodsList = new List<ShopMarketingCondition>();

                    // Rows are built exactly as in UpdateMarketingConfigAsync: one AppointGoods,
                    // Forever row per goods id, with the site, channel and user fields taken from
                    // the promotion.
                    input.ZyGoods.ForEach(item =>
                    {
                        var zyGoodsActivityInfo = new ShopMarketingCondition();
                        zyGoodsActivityInfo.ActiveId = marketingData.Id;
                        zyGoodsActivityInfo.QualificationType = QuaviNia.XTime.Shop.Enum.ShopQualificationType.AppointGoods;
                        zyGoodsActivityInfo.GoodsCatId = item.GoodsId;
                        zyGoodsActivityInfo.QualificationTimeType = QuaviNia.XTime.Shop.Enum.QualificationTimeType.Forever;

                        zyGoodsActivityInfo.SiteCode = marketingData.SiteCode;
                        zyGoodsActivityInfo.ChannelCode = marketingData.ChannelCode;
                        zyGoodsActivityInfo.CreatorUserName = marketingData.CreatorUserName;
                        zyGoodsActivityInfo.CreatorUserId = marketingData.CreatorUserId;
                        zyGoodsActivityInfo.LastModifierUserName = marketingData.LastModifierUserName;
                        zyGoodsActivityInfo.LastModifierUserId = marketingData.LastModifierUserId;

                        addRangeGoodsList.Add(zyGoodsActivityInfo);
                    });

                    // 批量新增秒杀商品
                    await _marketingConditionRepository.InsertManyAsync(addRangeGoodsList);
                }

                resultDto.IsCreated = true;
                resultDto.Message = "配置成功！";

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "编辑营销配置（秒杀）！");
                // The error is logged and rethrown, so the caller gets the exception.
                throw;
            }

            return resultDto;
        }
    }
}
