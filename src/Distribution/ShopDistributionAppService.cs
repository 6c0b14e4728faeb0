/*
 * Serves the signed-in user's shop distribution (referral commission) figures and settles pending
 * commissions in batches. Three read methods are each scoped to CurrentUser: a summary of
 * commission amounts and invitees, a paged list of commission line items, and a paged list of
 * invited members. CommissionCalcFunctionAsync reads finished, paid orders in a time window 100 at
 * a time, then settles each order in its own new unit of work. Settling moves ToBeSettled
 * commission rows to ToBeReceived, moves the amounts on each user's commission record, credits the
 * user's capital account and writes calc logs. ShopDistributionCommissionRollBackAsync is the
 * refund path: it marks the line items' commission rows OutStanding and subtracts the summed
 * amounts per user. The class holds no mutable state; it uses only the injected repositories and
 * managers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Distribution.Manager;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Manager;

namespace QuaviNia.XTime.Shop.Distribution
{
    /// <summary>
    /// Every method needs an authenticated caller unless it says otherwise.
    /// CommissionCalcFunctionAsync overrides this with AllowAnonymous, so it can run without a
    /// current user.
    /// </summary>
    [Authorize]
    public class ShopDistributionAppService : ApplicationService, IShopDistributionAppService
    {
        private readonly ILogger<ShopDistributionAppService> _logger;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IDistributionUserRelationshipRepository _distributionUserRelationshipRepository;
        private readonly IDistributionCommissionCalcLogsRepository _commissionCalcLogsRepository;
        /// <summary>
        /// Builds the calc log entities; the separate repository below inserts them.
        /// </summary>
        private readonly DistributionCommissionCalcLogsManager _commissionCalcLogsManager;
        private readonly IUserCapitalAccountsAppService _userCapitalAccountsAppService;
        private readonly IdentityUserManager _identityUserManager;
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        /// <summary>
        /// Looks up per-user, per-site commission records and changes their amounts without saving.
        /// Persisting those changes is left to UpdateManyAsync or to _userCommissionsRepository.
        /// </summary>
        private readonly UserCommissionsManager _userCommissionsManager;
        private readonly IUsersRepository _usersRepository;
        private readonly IDistributionCommissionRepository _distributionCommissionRepository;
        private readonly DistributionCommissionManager _distributionCommissionManager;
        private readonly IUserCommissionsRepository _userCommissionsRepository;
        /// <summary>
        /// Supplies the site code used to find the caller's commission record, and the nickname,
        /// mobile and avatar fields for the member list.
        /// </summary>
        private readonly IUserExtendsRepository _userExtendsRepository;
        /// <summary>
        /// Only stores the injected services; nothing is called here.
        /// </summary>
        public ShopDistributionAppService(ILogger<ShopDistributionAppService> logger,
        IOrdersRepository ordersRepository,
        IOrderGoodsRepository orderGoodsRepository,
        IDistributionUserRelationshipRepository distributionUserRelationshipRepository,
        IDistributionCommissionCalcLogsRepository commissionCalcLogsRepository,
        DistributionCommissionCalcLogsManager commissionCalcLogsManager,
        IUserCapitalAccountsAppService userCapitalAccountsAppService,
        IdentityUserManager identityUserManager,
        IGoodsSkuRepository goodsSkuRepository,
        UserCommissionsManager userCommissionsManager,
        IUsersRepository usersRepository,
        IDistributionCommissionRepository distributionCommissionRepository,
        DistributionCommissionManager distributionCommissionManager,
        IUserCommissionsRepository userCommissionsRepository,
        IUserExtendsRepository userExtendsRepository)
        {
            _logger = logger;
            _ordersRepository = ordersRepository;
            _orderGoodsRepository = orderGoodsRepository;
            _distributionUserRelationshipRepository =
                distributionUserRelationshipRepository;
            _commissionCalcLogsRepository = commissionCalcLogsRepository;
            _commissionCalcLogsManager = commissionCalcLogsManager;
            _userCapitalAccountsAppService = userCapitalAccountsAppService;
            _identityUserManager = identityUserManager;
            _goodsSkuRepository = goodsSkuRepository;
            _userCommissionsManager = userCommissionsManager;
            _usersRepository = usersRepository;
            _distributionCommissionRepository = distributionCommissionRepository;
            _distributionCommissionManager = distributionCommissionManager;
            _userCommissionsRepository = userCommissionsRepository;
            _userExtendsRepository = userExtendsRepository;
        }

        /// <summary>
        /// 查询用户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [UnitOfWork]
        public virtual async Task<ShopDistributionUserCommissionResponseDto> GetUserCommissionAsync(
            ShopDistributionUserCommissionRequestDto input)
        {
            var response = new ShopDistributionUserCommissionResponseDto();
            // CurrentUser.GetId reads the id of the authenticated caller that the class-level
            // Authorize requires.
            var userId = CurrentUser.GetId();
            var userExtendsInfo = await _userExtendsRepository.FindAsync(x => x.UserId == userId);
            // A user with no extends row has no site code. The response keeps all counts and
            // amounts at their defaults.
            if (userExtendsInfo == null)
                return response;
            // Commission records are keyed by user and site, so the site comes from the user's own
            // extends row and not from the request.
            var userCommissionsInfo = await _userCommissionsManager.GetByUserIdSiteCodeAsync(userId, userExtendsInfo.SiteCode);

            // A missing commission record gives zero for all three amounts instead of failing.
            response = new ShopDistributionUserCommissionResponseDto()
            {
                WithdrawalCommission = userCommissionsInfo?.WithdrawCash ?? 0,
                WithdrawalPendingCommission = userCommissionsInfo?.WaitingWithdraw ?? 0,
                TotalCommission = userCommissionsInfo?.TotalEarnings ?? 0
            };

            // Layer 1 relationships are the users this caller invited directly.
            List<DistributionUserRelationship> distributionUserRelationships =
                await _distributionUserRelationshipRepository.GetListAsync(x => x.InviterId == userId && x.Layer == 1);
            if (distributionUserRelationships!=null & distributionUserRelationships.Any())
            {
                // Counts relationship rows. Duplicate rows for one invitee would each count, while
                // the user id list below is made distinct.
                response.FirstDistributionNum = distributionUserRelationships.Count;
                var userIdList = distributionUserRelationships.Select(x => x.UserId).Distinct().ToList();
                // Collects the orders of every line item on which the caller is the first
                // distribution user, whatever the order's status.
                var firstDistributionOrderIds = (await _orderGoodsRepository.GetListAsync(x=>x.FirstDistributionUserId==userId)).Select(x=>x.OrderId).ToList();
                // One filter over orders, so an order that matches both conditions is summed once.
                // For example, an order by a direct invitee that also has a line item credited to
                // the caller is counted a single time.
                List<Orders> orderGoodsList = await _ordersRepository.GetListAsync(x => 
                userIdList.Contains(x.CreatorId.Value) ||firstDistributionOrderIds.Contains(x.Id));
                // Sums TotalPayMoney over every matched order with no status or payment filter.
                response.FirstDistributionTotalTransactionAmount = orderGoodsList.Sum(x=>x.TotalPayMoney);
            }

            // Layer 2 relationships are the second-level invitees.
            List<DistributionUserRelationship> secondDistributionUserRelationships =
                await _distributionUserRelationshipRepository.GetListAsync(x => x.InviterId == userId && x.Layer == 2);
            // Only the count is reported for the second layer; no amount is summed for it.
            response.SecondDistributionNum = secondDistributionUserRelationships.Count;
            return response;
        }

        /// <summary>
        /// 分销佣金订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [UnitOfWork]
        public virtual async Task<PagedResultDto<ShopDistributionOrderPageResponseDto>> GetShopDistributionOrderPageAsync(
            ShopDistributionOrderPageRequestDto input)
        {
            var response = new PagedResultDto<ShopDistributionOrderPageResponseDto>();
            // Converts the 1-based page index to a skip count, clamped at zero. PageIndex 3 with
            // PageSize 20 skips 40; PageIndex 1 or 0 skips 0.
            PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = (input.PageIndex - 1) * input.PageSize > 0 ? (input.PageIndex - 1) * input.PageSize : 0,
            };
            var userId = CurrentUser.GetId();
            IQueryable<Orders> orderQueryable = await _ordersRepository.GetQueryableAsync();
            IQueryable<OrderGoods> orderGoodsQueryable = await _orderGoodsRepository.GetQueryableAsync();
            // All four queryables are composed into one query below, so the joins run in the
            // database.
            IQueryable<DistributionCommission> distributionCommissionQueryable = await _distributionCommissionRepository.GetQueryableAsync();
            IQueryable<GoodsSKU> goodsSKUQueryable = await _goodsSkuRepository.GetQueryableAsync();

            // Inner joins keep only line items that have a commission row and an order. The SKU is
            // left-joined, so a line item whose SKU is missing still appears with a null image.
            // Only commission rows credited to the caller are kept, one result row per commission
            // row.
            var query = (from a in orderGoodsQueryable
                         join b in distributionCommissionQueryable
                         on a.Id equals b.OrderGoodsId
                         join c in orderQueryable
                         on a.OrderId equals c.Id
                         join d in goodsSKUQueryable
                         on new { Id = a.GoodsSKUId } equals new { Id = (Guid)d.Id! }
                         into d_join
                         from d in d_join.DefaultIfEmpty()
                         where b.DistributionUserId == userId
                         select new
                         {
                             // The tab filters below compare raw commission status numbers,
                             // together with the order's IsEnableRefund flag for the two tabs that
                             // use status 1. A Status outside 0 to 4 adds no filter.
                             OrderGood = a,
                             DistributionCommission = b,
                             Order = c,
                             SKU =d
                         })
                         .WhereIf((input.Status == 0), x =>
                         (int)x.DistributionCommission.Status == 2 || ((int)x.DistributionCommission.Status == 1 && x.Order.IsEnableRefund == false))
                        .WhereIf((input.Status == 1), x => (int)x.DistributionCommission.Status == 1 && x.Order.IsEnableRefund == true)
                        .WhereIf((input.Status == 2), x => (int)x.DistributionCommission.Status == 4)
                        .WhereIf((input.Status == 3), x => (int)x.DistributionCommission.Status == 3)
                        .WhereIf((input.Status == 4), x => (int)x.DistributionCommission.Status == 0);
            // Fetches only the requested page; the counts and totals below run as separate queries
            // on the same composed query.
            var distributionCommissionList = query.PageBy(requestDto).ToList();

            // Each total repeats the condition of the matching tab filter. Because it runs over
            // the already filtered query, a request with a tab set gets zero for the other four
            // totals. For example, with Status 2 only alreadyArrival can be non-zero.
            var waitingForSettlement = query.Where(x => (int)x.DistributionCommission.Status == 2 || ((int)x.DistributionCommission.Status == 1 && x.Order.IsEnableRefund == false)).Sum(x=>x.DistributionCommission.Commission);
            var waitingForWithdrawal = query.Where(x => (int)x.DistributionCommission.Status == 1 && x.Order.IsEnableRefund == true).Sum(x=>x.DistributionCommission.Commission);
            var alreadyArrival = query.Where(x => (int)x.DistributionCommission.Status == 4).Sum(x => x.DistributionCommission.Commission);
            var lapse = query.Where(x => (int)x.DistributionCommission.Status == 3).Sum(x => x.DistributionCommission.Commission);
            var refund = query.Where(x => (int)x.DistributionCommission.Status == 0).Sum(x => x.DistributionCommission.Commission);

            // The total count is taken before paging. The five totals are copied onto every row of
            // the page rather than returned once.
            response = new PagedResultDto<ShopDistributionOrderPageResponseDto>(query.Count(), distributionCommissionList.Select(x => new ShopDistributionOrderPageResponseDto()
            {
                WaitingForSettlement = waitingForSettlement,
                WaitingForWithdrawal = waitingForWithdrawal,
                AlreadyArrival = alreadyArrival,
                Lapse = lapse,
                Refund = refund,

                OrderGoodsId = x.OrderGood.Id,
                OrderId = x.Order.Id,
                OrderAfterSaleStatus = x.Order.AfterSaleStatus,
                OrderDelDistributionComputingForCancel = x.DistributionCommission.DelDistributionComputingForCancel,
                OrderSettlementTime = x.DistributionCommission.SettlementTime,
                OrderSettlementDays = x.DistributionCommission.SettlementDays,
                OrderDistributionCommissionId = x.DistributionCommission.Id,
                OrderDistributionCommissionStatus = x.DistributionCommission.Status,
                OrderOrderNo = x.Order.OrderNo,
                OrderDistributionCommission = x.DistributionCommission.Commission,
                GoodsImage = x.SKU?.Image,
                GoodsQuantity = x.OrderGood.Quantity,
                GoodsSkuId = x.OrderGood.GoodsSKUId,
                GoodsSkuName = x.OrderGood.GoodsName,
                GoodsCostPrice = x.OrderGood.CostPrice,
                GoodsRetailPrice = x.OrderGood.RetailPrice,
                GoodsSalePrice = x.OrderGood.ActualPrice,
                GoodsSpecificationValues = x.OrderGood.SpecificationValues,
                OrderTotalDistributionMoney = x.DistributionCommission.Commission,
            })
                .ToList());
            return response;
        }

        /// <summary>
        /// 分销佣金会员列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [UnitOfWork]
        public virtual async Task<PagedResultDto<ShopDistributionMemberPageResponseDto>> GetShopDistributionMemberPageAsync(
            ShopDistributionMemberPageRequestDto input)
        {
            var response = new PagedResultDto<ShopDistributionMemberPageResponseDto>();
            // Same 1-based paging rule as the order list: a skip of (PageIndex - 1) * PageSize,
            // never below zero.
            PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = (input.PageIndex - 1) * input.PageSize > 0 ? (input.PageIndex - 1) * input.PageSize : 0,
            };
            var userId = CurrentUser.GetId();
            IQueryable<DistributionUserRelationship> distributionUserRelationshipQueryable =
                await _distributionUserRelationshipRepository.GetQueryableAsync();
            IQueryable<IdentityUser> identityUserQueryable = await _identityUserManager.GetQueryableAsync();
            IQueryable<UserExtends> userExtendsQueryable = await _userExtendsRepository.GetQueryableAsync();
            //分销会员列表
            var query = (from a in distributionUserRelationshipQueryable
                         join b in identityUserQueryable
                         on a.UserId equals b.Id
                         join c in userExtendsQueryable on b.Id equals c.UserId
                         where a.InviterId == userId
                         select new
                         {
                             DistributionUserRelationship = a,
                             IdentityUser = b,
                             UserExtends = c,
                         })
                         .WhereIf(!string.IsNullOrEmpty(input.Keyword), x =>
                         x.IdentityUser.Name.Contains(input.Keyword!) || x.IdentityUser.Surname.Contains(input.Keyword!))
                         .WhereIf((input.MemberTimeStart != null), x => x.UserExtends.CreationTime >= input.MemberTimeStart)
                         .WhereIf((input.MemberTimeEnd != null), x => x.UserExtends.CreationTime <= input.MemberTimeEnd)
                         .WhereIf((input.LayerNumber != null), x => x.DistributionUserRelationship.Layer == input.LayerNumber);

            // Fetches the requested page; the total comes from a second Count query on the unpaged
            // filter.
            var userExtends = query.PageBy(requestDto).ToList();

            response = new PagedResultDto<ShopDistributionMemberPageResponseDto>(query.Count(), userExtends.Select(x => new ShopDistributionMemberPageResponseDto()
            {
                UserNickName = x.UserExtends.Nickname,
                UserId = x.IdentityUser.Id,
                UserMobile = x.UserExtends.Mobile,
                UserCreationTime = x.UserExtends.CreateTime,
                UserAvatarFileId=x.UserExtends.AvatarFileId,
            })
                .ToList());
            return response;
        }

        /// <summary>
        /// 商城分销佣金计算
        /// </summary>
        /// <param name="beginSearchTime"></param>
        /// <param name="endSearchTime"></param>
        /// <param name="siteCode"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [AllowAnonymous]
        [UnitOfWork]
        public virtual async Task<ShopDistributionCommissionCalcResultDto> CommissionCalcFunctionAsync(DateTime beginSearchTime, DateTime endSearchTime, string siteCode)
        {
            // Returned with its default content; the results of the run are visible only through
            // the logs and the changed rows.
            var response = new ShopDistributionCommissionCalcResultDto();
            int pageIndex = 1;
            bool loop = true;
            var orderInfoList = new List<Orders>();
            // Reads every page of matching orders before settling any of them, so settling never
            // runs against a half-read window.
            while (loop)
            {
                // Fixed page size of 100, with the same window and site passed on each request.
                ShopCommissionCalcPageRequestDto pageRequestDto = new ShopCommissionCalcPageRequestDto()
                {
                    PageIndex = pageIndex,
                    PageSize = 100,
                    BeginSearchTime = beginSearchTime,
                    EndSearchTime = endSearchTime,
                    SiteCode = siteCode
                };
                var pageResponse = await GetCommissionCalcOrderPageFunctionAsync(pageRequestDto).ConfigureAwait(false);
                // A null page ends the loop with an error log. The orders already collected are
                // still settled.
                if (pageResponse != null)
                {
                    _logger.LogInformation("GetCommissionCalcOrderPageFunctionAsync count:{ItemsCount}",
                        pageResponse.Items.Count);
                    // Stops on the first empty page. With 250 matching orders, pages 1 to 3 return
                    // 100, 100 and 50, page 4 is empty, and the loop ends after four queries.
                    if (!pageResponse.Items.Any())
                    {
                        loop = false;
                    }
                    else
                    {
                        orderInfoList.AddRange(pageResponse.Items);
                        // Each page reruns the filter and count, so the loop relies on later pages
                        // being computed against the same window.
                        pageIndex++;
                    }
                }
                else
                {
                    _logger.LogError("GetCommissionCalcOrderPageFunctionAsync Error");
                    loop = false;
                }
            }

            if (orderInfoList.Any())
            {
                // Orders are settled one after another. A failure in one order is logged and
                // recorded inside DoCommissionCalcFunctionAsync and does not end this loop.
                foreach (Orders orderInfo in orderInfoList)
                {
                    await DoCommissionCalcFunctionAsync(orderInfo, siteCode).ConfigureAwait(false);
                }

                _logger.LogInformation("商城分销佣金计算结束");
            }
            else
            {
                _logger.LogInformation("商城分销佣金计算,没有符合条件的订单");
            }

            return response;
        }

        /// <summary>
        /// 分销佣金回滚
        /// </summary>
        /// <param name="shopOrderGoodsDtoList"></param>
        /// <param name="siteCode"></param>
        /// <returns></returns>
        [RemoteService(false)]
        [UnitOfWork]
        public virtual async Task ShopDistributionCommissionRollBackAsync(List<ShopOrderGoodsDto> shopOrderGoodsDtoList, string siteCode)
        {
            // Any failure is logged and rethrown, so the method's unit of work does not complete
            // and none of the rollback is saved.
            try
            {
                // An empty list does nothing except return; the start and end logs are skipped
                // too.
                if (shopOrderGoodsDtoList.Any())
                {
                    _logger.LogInformation("佣金信息回滚(退款)开始");
                    // Only line items with a non-empty FirstDistributionUserId can carry
                    // commission, so only their ids are looked up.
                    var orderGoodsIdList = shopOrderGoodsDtoList.Where(x =>
                            x.FirstDistributionUserId != null && x.FirstDistributionUserId != Guid.Empty)
                        .Select(x => x.Id).ToList();
                    if (orderGoodsIdList.Any())
                    {
                        //查询订单商品下存在的分销
                        List<DistributionCommission> commissionInfoList =
                            await _distributionCommissionRepository.GetListAsync(x => orderGoodsIdList.Contains(x.OrderGoodsId)).ConfigureAwait(false);
                        if (commissionInfoList.Any())
                        {
                            //退款信息
                            List<ShopDistributionCommissionInitDto> userCommissionInitDtoList = new List<ShopDistributionCommissionInitDto>();
                            // Sums the amounts per distribution user across all line items. For
                            // example, rows of 5 and 3 for the same user become one entry of 8.
                            foreach (DistributionCommission shopDistributionCommission in commissionInfoList)
                            {
                                _logger.LogInformation("佣金信息回滚(退款)流程，orderGoodsId:{OrderGoodsId}",
                                    shopDistributionCommission.OrderGoodsId);
                                //判断分销用户是否存在 并且佣金要大于0
                                if (shopDistributionCommission != null &&
                                    shopDistributionCommission.DistributionUserId.HasValue &&
                                    shopDistributionCommission.Commission > 0M)
                                {
                                    //获取分销用户
                                    var userCommission =
                                        userCommissionInitDtoList.FirstOrDefault(x =>
                                            x.UserId == shopDistributionCommission.DistributionUserId);
                                    if (userCommission == null)
                                    {
                                        userCommissionInitDtoList.Add(new ShopDistributionCommissionInitDto()
                                        {
                                            UserId = shopDistributionCommission.DistributionUserId.Value,
                                            Commission = shopDistributionCommission.Commission,
                                        });
                                    }
                                    else
                                    {
                                        userCommission.Commission += shopDistributionCommission.Commission;
                                    }
                                }

                                // Every loaded row is set to OutStanding, whatever its previous
                                // status.
                                shopDistributionCommission.SetStatus(ShopCommissionStatus.OutStanding);
                            }

                            //更新分销佣金
                            await _distributionCommissionRepository.UpdateManyAsync(commissionInfoList).ConfigureAwait(false);
                            //更改分销用户资产信息

                            List<UserCommissions> updateUserCommissionList = new List<UserCommissions>();
                            // Subtracts each user's summed amount from that user's record for the
                            // given site.
                            foreach (var userCommissionInfo in userCommissionInitDtoList)
                            {
                                var userCommission = await _userCommissionsManager.GetByUserIdSiteCodeAsync(userCommissionInfo.UserId, siteCode).ConfigureAwait(false);
                                // A user with no commission record for the site is skipped.
                                // Nothing is subtracted, although that user's rows were already
                                // set to OutStanding.
                                if (userCommission == null)
                                {
                                    continue;
                                }
                                // The amount is negated, so a sum of 8 is applied as -8.
                                userCommission = await _userCommissionsManager.UpdatePendingSettlementNoSaveAsync(userCommission, userCommissionInfo.Commission * -1).ConfigureAwait(false);
                                updateUserCommissionList.Add(userCommission);
                                _logger.LogInformation("佣金信息回滚(退款)流程,用户待结算佣金扣减，UserId:{UserId},Commission:{Commission}", userCommissionInfo.UserId, userCommissionInfo.Commission);
                            }
                            // All changed user records are saved in one batch call.
                            await _userCommissionsManager.UpdateManyAsync(updateUserCommissionList).ConfigureAwait(false);
                        }
                    }

                    _logger.LogInformation("佣金信息回滚(退款)结束");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "佣金信息回滚(退款)");
                throw;
            }
        }


        /// <summary>
        /// 商城分佣金享计算订单分页
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task<PagedResultDto<Orders>> GetCommissionCalcOrderPageFunctionAsync(ShopCommissionCalcPageRequestDto input)
        {
            var response = new PagedResultDto<Orders>();
            // Same 1-based paging rule: skip (PageIndex - 1) * PageSize, never below zero.
            PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = (input.PageIndex - 1) * input.PageSize > 0 ? (input.PageIndex - 1) * input.PageSize : 0,
            };
            IQueryable<Orders> orderQueryable = await _ordersRepository.GetQueryableAsync().ConfigureAwait(false);
            // Finished, paid orders of the site whose FinishTime is in the window, begin inclusive and end
            // exclusive, so windows laid end to end do not overlap; an order that may still be refunded
            // only when it has no after-sale case.
            IQueryable<Orders> query = orderQueryable.Where(x => x.SiteCode == input.SiteCode &&
                (int)x.Status == (int)OrderStatus.Finish && (int)x.PaymentStatus == (int)PaymentStatus.HasPaid &&
                x.FinishTime >= input.BeginSearchTime && x.FinishTime < input.EndSearchTime && (x.IsEnableRefund == false
                || x.IsEnableRefund == true && (int)x.AfterSaleStatus == (int)AfterSaleStatus.NoAfterSale));

            // Returns the current page; the count below is a second query on the same filter and
            // is not used by the caller's loop.
            var list = query.PageBy(requestDto).ToList();
            var count = query.Count();
            response = new PagedResultDto<Orders>(count, list);
            return response;
        }


        /// <summary>
        /// 佣金结算服务
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="siteCode"></param>
        /// <returns></returns>
        private async Task DoCommissionCalcFunctionAsync(Orders orders, string siteCode)
        {
            try
            {
                // requiresNew opens a unit of work separate from the caller's. The writes for this
                // order commit together when it completes, independent of the other orders.
                using var orderUnitOfWork = UnitOfWorkManager.Begin(requiresNew: true);
                //获取订单商品表
                List<OrderGoods> orderGoodsList = await _orderGoodsRepository.GetListAsync(x => x.OrderId == orders.Id).ConfigureAwait(false);
                if (orderGoodsList.Any())
                {
                    //需要修改的分销佣金列表
                    List<DistributionCommission> updateDistributionCommissionList = new List<DistributionCommission>();
                    //用户资产进行计算的列表
                    List<ShopDistributionCommissionInitDto> userCommissionDtoList = new List<ShopDistributionCommissionInitDto>();
                    //循环订单商品表
                    foreach (OrderGoods orderGood in orderGoodsList)
                    {
                        //获取订单商品下待结算,在结算周期内的分销计算
                        List<DistributionCommission> distributionCommissionList =
                            await _distributionCommissionRepository.GetListAsync(x => x.OrderGoodsId == orderGood.Id && (int)x.Status == (int)ShopCommissionStatus.ToBeSettled).ConfigureAwait(false);
                        if (!distributionCommissionList.Any())
                        {
                            continue;
                        }

                        foreach (var shopDistributionCommission in distributionCommissionList)
                        {
                            // Rows with no user or with a commission of zero or less still move to
                            // ToBeReceived but add nothing to any user's amount.
                            if (shopDistributionCommission != null && shopDistributionCommission.DistributionUserId != null &&
                                shopDistributionCommission.Commission > 0M)
                            {
                                //获取分销用户
                                var userCommission =
                                    userCommissionDtoList.FirstOrDefault(x => x.UserId == shopDistributionCommission.DistributionUserId);
                                // The amounts are summed per user across all line items of the
                                // order. A user earning 5 on one item and 3 on another gets one
                                // entry of 8.
                                if (userCommission == null)
                                {
                                    userCommissionDtoList.Add(new ShopDistributionCommissionInitDto()
                                    {
                                        UserId = shopDistributionCommission.DistributionUserId.Value,
                                        Commission = shopDistributionCommission.Commission,
                                    });
                                }
                                else
                                {
                                    userCommission.Commission += shopDistributionCommission.Commission;
                                }
                            }

                            //更改佣金结算状态
                            var changeDistributionCommission = await _distributionCommissionManager
                                .UpdateStatusNoSaveAsync(shopDistributionCommission,
                                    ShopCommissionStatus.ToBeReceived)
                                .ConfigureAwait(false);
                            // Collects each changed row so they are saved in one batch and grouped
                            // for the logs.
                            updateDistributionCommissionList.Add(changeDistributionCommission);
                        }
                    }

                    await _distributionCommissionRepository.UpdateManyAsync(updateDistributionCommissionList).ConfigureAwait(false);
                    //用户资产计算
                    foreach (var userCommissionInfo in userCommissionDtoList)
                    {
                        //更改用户资产
                        var userCommission = await _userCommissionsManager.GetByUserIdSiteCodeAsync(userCommissionInfo.UserId, siteCode).ConfigureAwait(false);
                        // For an existing record the same amount leaves one field and is added to
                        // another. An entry of 8 is applied as -8 through
                        // UpdatePendingSettlementNoSaveAsync and +8 through
                        // UpdateTotalNoSaveAsync, then saved.
                        if (userCommission != null)
                        {
                            await _userCommissionsManager.UpdatePendingSettlementNoSaveAsync(userCommission, userCommissionInfo.Commission * -1).ConfigureAwait(false);
                            await _userCommissionsManager.UpdateTotalNoSaveAsync(userCommission, userCommissionInfo.Commission).ConfigureAwait(false);
                            await _userCommissionsRepository.UpdateAsync(userCommission).ConfigureAwait(false);
                        }
                        else
                        {
                            // A user with no record for the site gets a new one. The order's
                            // amount is passed as the first amount argument and zero as the other
                            // three.
                            userCommission = await _userCommissionsManager.CreateNoSaveAsync(userCommissionInfo.UserId, siteCode, userCommissionInfo.Commission, 0M, 0M, 0M).ConfigureAwait(false);
                            await _userCommissionsRepository.InsertAsync(userCommission).ConfigureAwait(false);
                        }

                        //用户资产计算
                        await UserCapitalAccountsMovableFunctionAsync(userCommissionInfo.UserId, userCommissionInfo.Commission, siteCode).ConfigureAwait(false);
                    }

                    //计算日志
                    List<DistributionCommissionCalcLogs> addCalLogList = new List<DistributionCommissionCalcLogs>();
                    // No rows changed means no success log for this order.
                    if (updateDistributionCommissionList.Any())
                    {

                        // One log is written for each distinct line item that had at least one
                        // changed row.
                        var orderGoodIdList = updateDistributionCommissionList.Select(x => x.OrderGoodsId).Distinct().ToList();
                        foreach (var orderGoodsId in orderGoodIdList)
                        {
                            var distributionCommissionList =
                                updateDistributionCommissionList.Where(x => x.OrderGoodsId == orderGoodsId).ToList();
                            //第一层(直接推广用户)
                            var firstDistributionInfo = distributionCommissionList.FirstOrDefault(x => x.Layer == 1);
                            //第二层(间接推广用户)
                            var secondDistributionInfo = distributionCommissionList.FirstOrDefault(x => x.Layer == 2);
                            // The order's full TotalPayMoney goes into each line item's log. An
                            // order with two commissioned line items gets two logs that carry the
                            // same order total.
                            var calcLogs = await _commissionCalcLogsManager.CreateAsync(
                                    orders.CreatorId!.Value,
                                    orders.Id,
                                    orderGoodsId,
                                    orders.TotalPayMoney,
                                    firstDistributionInfo?.DistributionUserId,
                                    firstDistributionInfo?.Commission ?? 0M,
                                    secondDistributionInfo?.DistributionUserId,
                                    secondDistributionInfo?.Commission ?? 0M,
                                    ShopDistributionCommissionCalcStatus.Success)
                                .ConfigureAwait(false);
                            addCalLogList.Add(calcLogs);
                        }

                        // All success logs for the order are inserted in one batch inside the
                        // order's unit of work.
                        await _commissionCalcLogsRepository.InsertManyAsync(addCalLogList).ConfigureAwait(false);
                        _logger.LogInformation("商城分销佣金计算写入日志成功,OrderId:{ShopOrdersId}", orders.Id);
                    }
                }

                // Commits everything done for this order. The using declaration disposes the unit
                // of work when the try block is left, before the catch block runs.
                await orderUnitOfWork.CompleteAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The order's own unit of work is rolled back, so nothing of it stays and its
                // commissions wait for a later run. The error is logged, not rethrown, so one failing
                // order does not stop the loop in CommissionCalcFunctionAsync. A Fail log with no line
                // item, users or amounts is written in its place.
                _logger.LogError(e, "商城分销佣金计算");
                //添加日志错误信息
                var calcLogs = await _commissionCalcLogsManager.CreateAsync(
                        orders.CreatorId!.Value,
                        orders.Id,
                        null,
                        0M,
                        null,
                        0M,
                        null,
                        0M,
                        ShopDistributionCommissionCalcStatus.Fail
                    )
                    .ConfigureAwait(false);
                // The inner unit of work is already disposed here, so this Fail log is written
                // through the caller's ambient unit of work and not the order's.
                await _commissionCalcLogsRepository.InsertAsync(calcLogs).ConfigureAwait(false);
                _logger.LogInformation("商城分销佣金计算写入错误日志成功,OrderId:{ShopOrdersId}", orders.Id);
            }
        }


        /// <summary>
        /// Wraps one credit to the user's capital account: an inward income movement of the
        /// brokerage type for the given amount, with no frozen part, under the given site.
        /// </summary>
        private async Task UserCapitalAccountsMovableFunctionAsync(Guid userId, decimal totalCapitalCal, string siteCode)
        {
            UserCapitalAccountsMovableRequestDto movableRequestDto = new UserCapitalAccountsMovableRequestDto()
            {
                UserId = userId,
                SiteCode = siteCode,
                Capital = totalCapitalCal,
                FrozenCapital = 0M,
                Type = CapitalType.Into,
                ChanngeType = CapitalChanngeType.Income,
                MovableType = UserCapitalAccountMovableType.Brokerage,
                Synopsis = "商城分销佣金",
            };
            // Hands the movement to the capital account service; this method adds no further
            // checks on the amount.
            await _userCapitalAccountsAppService.UserCapitalAccountsMovableFunctionAsync(movableRequestDto).ConfigureAwait(false);
        }
    }
}
