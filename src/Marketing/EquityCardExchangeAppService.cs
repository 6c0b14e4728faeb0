/*
 * Redeems an exchange code for an equity card on behalf of the signed-in user, under a per-user
 * distributed lock. The method first rejects the request if the user has no confirmed phone
 * number, the card or its exchange entry is missing, the user already holds a card with the same
 * Code, or the submitted code is unknown, already used or failed. For cards marked for immediate
 * use, it fills the response with a site taken from the code. It then takes a lock for this user
 * and card and a lock for the code, re-reads the code's status, marks it Exchanged and creates the
 * card record. If the code is linked to an order and the card is an upgrade card, that order and
 * its goods are reset and saved. On any exception inside that locked section, the created record
 * is rolled back and the code is set to Failed before an exception is rethrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Identity;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using QuaviNia.XTime.Guid;
using QuaviNia.XTime.Shop.Common;
using QuaviNia.XTime.Shop.Common.Dto.Request;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Site.Form;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Order.Dto;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.Header.Core.Utils;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Shop.Order.Dto.Request;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 权益卡转换
    /// </summary>
    [Authorize]
    public class EquityCardExchangeAppService : ApplicationService, IEquityCardExchangeAppService
    {
        private readonly ILogger<EquityCardExchangeAppService> _logger;
        private readonly IEquityCardExchangeRepository _exchangeRepository;
        private readonly EquityCardExchangeManager _equityCardExchangeManager;
        private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
        private readonly IEquityCardDistributionUserGroupsRepository _cardDistributionUserGroupsRepository;
        private readonly ISitesRepository _sitesRepository;
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly OrderManager _orderManager;
        private readonly IOrdersRepository _ordersRepository;
        private readonly OrderGoodsManager _orderGoodsManager;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IEquityCardRecordsAppService _equityCardRecordsAppService;
        /// <summary>
        /// Injected and stored, but not read by the method below.
        /// </summary>
        private readonly IDistributedCache<string> _cache;
        private readonly IIdentityUserRepository _identityUserRepository;
        /// <summary>
        /// Creates all three locks used below: one per user, one per user and card, and one per
        /// exchange code and shop.
        /// </summary>
        private readonly IDistributedLockFactory _distributedLockFactory;

        public EquityCardExchangeAppService(
            ILogger<EquityCardExchangeAppService> logger,
            IEquityCardExchangeRepository exchangeRepository,
            EquityCardExchangeManager equityCardExchangeManager,
            IEquityCardRecordsRepository equityCardRecordsRepository,
            IEquityCardDistributionUserGroupsRepository cardDistributionUserGroupsRepository,
            ISitesRepository sitesRepository,
            IEquityCardsRepository equityCardsRepository,
            OrderManager orderManager,
            IOrdersRepository ordersRepository,
            OrderGoodsManager orderGoodsManager,
            IOrderGoodsRepository orderGoodsRepository,
            IEquityCardRecordsAppService equityCardRecordsAppService,
            IDistributedCache<string> distributedCache,
             IIdentityUserRepository identityUserRepository,
            IDistributedLockFactory distributedLockFactory)
        {
            _logger = logger;
            _exchangeRepository = exchangeRepository;
            _equityCardExchangeManager = equityCardExchangeManager;
            _equityCardRecordsRepository = equityCardRecordsRepository;
            _cardDistributionUserGroupsRepository = cardDistributionUserGroupsRepository;
            _sitesRepository = sitesRepository;
            _equityCardsRepository = equityCardsRepository;
            _orderManager = orderManager;
            _ordersRepository = ordersRepository;
            _orderGoodsManager = orderGoodsManager;
            _orderGoodsRepository = orderGoodsRepository;
            _equityCardRecordsAppService = equityCardRecordsAppService;
            _cache = distributedCache;
            _identityUserRepository = identityUserRepository;
            _distributedLockFactory = distributedLockFactory;
        }

        /// <summary>
        /// 权益卡转换功能
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardExchangeResponseDto> EquityCardExchangeFunctionAsync(EquityCardExchangeRequestDto input)
        {
            // Collects Code and Message on rejections and the site fields on success; a successful
            // redemption leaves Code and Message unset.
            EquityCardExchangeResponseDto result = new EquityCardExchangeResponseDto();
            // 获取当前用户ID
            var currentUserId = QuaviniaXTimeClaimsPrincipalFactory.GetUserId();

            // 添加Redis分布式锁防止重复兑换
            var getCarlock = await _distributedLockFactory.CreateLockAsync($"EquityCardExchangeAsync_Exchange_{currentUserId}", TimeSpan.FromSeconds(10));
            // The using block holds the per-user lock for the whole redemption, so two requests
            // from the same user do not run it at once; the ten-second span is the lock's expiry.
            using (getCarlock)
            {
                // A request that cannot get the lock ends with an exception, not a returned
                // result, so the caller receives only the message and not the 355 code.
                if (!getCarlock.IsAcquired)
                {
                    result.Message = "您的操作过于频繁，请稍后再试";
                    result.Code = "355";
                    throw new Exception(result.Message);
                }
                // 获取用户信息
                var user = await _identityUserRepository.GetAsync(currentUserId.GetValueOrDefault());
                // 判断用户是否手机号已经认证
                if (string.IsNullOrWhiteSpace(user.PhoneNumber) || user.PhoneNumberConfirmed == false)
                {
                    // 跳转到手机号绑定页面
                    result.Message = "请先验证手机号";
                    // Like the lock failure, this rejection is thrown, so the 30025 code set on
                    // result does not reach the caller.
                    result.Code = "30025";
                    throw new Exception(result.Message);
                }

                // 1. 验证权益卡是否存在
                var equityCard = await _equityCardsRepository.GetAsync(x => x.Id == input.EquityCardId && x.IsDeleted == false);
                // From here on, rejections are returned as a normal result with a code, not
                // thrown.
                if (equityCard == null)
                {
                    result.Code = "20001";
                    result.Message = "权益卡不存在";
                    return result;
                }

                // 2. 检查权益卡是否参与兑换并成功分发给用户
                var exchangeInfo = await _exchangeRepository.GetAsync(x => x.EquityCardId == input.EquityCardId && x.IsDeleted == false);
                // Looked up by card id only, not by the submitted code; its SurvivalTime later
                // becomes the record's ValidityDays.
                if (exchangeInfo == null)
                {
                    result.Code = "20004";
                    result.Message = "权益卡未参与兑换";
                    return result;
                }

                // 验证用户是否已经拥有该权益卡
                var isDistributed = await _equityCardRecordsRepository.AnyAsync(x =>
                    x.UserId == currentUserId && x.Code == equityCard.Code && x.IsDeleted == false);

                // Ownership is matched by the card's Code, not its id, so any live record with the
                // same Code for this user blocks a second redemption.
                if (isDistributed)
                {
                    result.Code = "20003";
                    result.Message = "您已经兑换过该权益卡";
                    return result;
                }

                // 3. 验证兑换码是否有效
                var exchange = await _exchangeRepository.GetAsync(x =>
                    x.EquityCardId == input.EquityCardId &&
                    x.Code == input.Code &&
                    x.IsDeleted == false);

                // The code must belong to the requested card; a valid code for a different card is
                // treated as invalid here.
                if (exchange == null)
                {
                    result.Code = "20005";
                    result.Message = "兑换码无效";
                    return result;
                }

                // 验证兑换码状态
                if (exchange.Status == EquityCardExchangeStatus.Exchanged.GetHashCode())
                {
                    // This first status check runs without the code lock and only rejects early;
                    // the check that counts is repeated once the code lock is held.
                    result.Code = "20006";
                    result.Message = "该兑换码已被兑换";
                    return result;
                }
                else if (exchange.Status == EquityCardExchangeStatus.Failed.GetHashCode())
                {
                    result.Code = "20007";
                    result.Message = "该兑换码已失效";
                    return result;
                }

                // 根据不同的核销码获取对应的站点信息
                if (!string.IsNullOrWhiteSpace(exchange.SiteId))
                {
                    // 查看是否立即使用状态
                    if (equityCard.IsStraightaway == true)
                    {
                        // 使用核销码指定的站点信息替换掉原来的默认站点
                        var siteinfo = await _sitesRepository.FindAsync(z => z.Id == exchange.SiteId && z.IsDeleted == false);
                        if (siteinfo != null)
                        {
                            // 定义过滤字符串
                            var distribution = siteinfo.DistributionType.Split(',').Select(z => z.ToInt32());
                            // 查找主配送站点
                            var site = await _sitesRepository.FindAsync(z => z.IsDeleted == false && z.MerchantId == siteinfo.MerchantId && distribution.Contains(z.SiteType));
                            // If no matching site is found, SiteType keeps its default value. That
                            // value differs from 2, so the following check still copies the code's
                            // SiteId into SelftakeId. The copy also happens when the code's own
                            // site was not found.
                            if (site != null)
                            {
                                result.SiteType = site.SiteType;
                            }
                            result.SiteId = siteinfo.Id;
                            result.SameCity = siteinfo.SameCity;
                        }

                        // 判断是否是部门站
                        if (result.SiteType != 2)
                        {
                            // 假设配送不需要配送门店绑定到员工上
                            result.SelftakeId = exchange.SiteId;
                        }
                    }
                }

                // Declared outside the try block so the catch can pass its LoggingMessage to the
                // rollback; it stays null if the failure happens before the record is created.
                EquityCardRecordsCreateUpdateResponseDto resultequity = null;

                // 使用Redis分布式锁防止并发兑换
                var distributedLockKey = $"EquityCardExchangeAsync_{currentUserId.GetValueOrDefault()}_{input.EquityCardId}";
                // This lock is nested inside the per-user lock and is keyed by both user and card.
                var redLock = await _distributedLockFactory.CreateLockAsync(distributedLockKey, TimeSpan.FromSeconds(10));
                try
                {
                    if (!redLock.IsAcquired)
                    {
                        result.Message = "您的操作过于频繁，请稍后再试";
                        result.Code = "355";
                        throw new Exception(result.Message);
                    }
                    // 加锁校验兑换码状态
                    using var exchangeLock = await _distributedLockFactory.CreateLockAsync($"EquityCardExchange_Check_Code_{exchange.Id}_{exchange.ShopId}", TimeSpan.FromSeconds(10));
                    // The per-user locks do not stop two different users from redeeming the same
                    // code. This lock is keyed by the code and its shop, so it serialises those
                    // users.
                    if (!exchangeLock.IsAcquired)
                    {
                        result.Message = "您的操作过于频繁，请稍后再试";
                        result.Code = "355";
                        throw new Exception(result.Message);
                    }
                    // 重新获取最新的兑换码状态
                    var latestExchange = await _exchangeRepository.GetAsync(x => x.Id == exchange.Id);
                    // A status other than NotExchanged, Exchanged or Failed falls through both
                    // branches and is overwritten with Exchanged below.
                    if (latestExchange.Status != EquityCardExchangeStatus.NotExchanged.GetHashCode())
                    {
                        if (latestExchange.Status == EquityCardExchangeStatus.Exchanged.GetHashCode())
                        {
                            result.Code = "20006";
                            result.Message = "该兑换码已被兑换";
                            return result;
                        }
                        else if (latestExchange.Status == EquityCardExchangeStatus.Failed.GetHashCode())
                        {
                            result.Code = "20007";
                            result.Message = "该兑换码已失效";
                            return result;
                        }
                    }
                    // 更新兑换码状态为已兑换
                    _equityCardExchangeManager.UpdateStatus(latestExchange, EquityCardExchangeStatus.Exchanged);

                    // 4. 生成权益卡兑换记录
                    EquityCardRecordsCreateDto createDto = new EquityCardRecordsCreateDto
                    {
                        UserId = currentUserId.GetValueOrDefault(),
                        EquityCardId = input.EquityCardId,
                        CardName = equityCard.CardName,
                        ValidityDays = exchangeInfo.SurvivalTime,
                        LowestPrice = 0,
                        EndTime = equityCard.EndTime,
                        CardCount = equityCard.CardCount,
                        Code = equityCard.Code,
                        ImgUrl = equityCard.ImgUrl,
                        Description = equityCard.Description
                    };
                    // The returned LoggingMessage is what the catch block passes back to undo this
                    // record. The status change just made is persisted only when the method's unit
                    // of work completes.
                    resultequity = await _equityCardRecordsAppService.CreateEquityCardRecordsUpdateAsync(createDto);

                    // 5. 检查此卡是否是升级卡
                    if (!string.IsNullOrWhiteSpace(latestExchange.OrderId))
                    {
                        // 升级卡需要找到升级前的订单
                        if (equityCard.IsUpgrade == true && !string.IsNullOrWhiteSpace(equityCard.UpgradationConductId))
                        {
                            // 优先使用核销码中的订单ID
                            var order = await _ordersRepository.GetAsync(latestExchange.OrderId);
                            // 未找到关联订单时记录警告
                            if (order == null)
                            {
                                // The warning is only logged; the redemption continues and the
                                // card record created above is kept.
                                _logger.LogWarning(
                                    $"升级卡关联订单查找为空,兑换码 {latestExchange}," +
                                    $"核销码指定权益卡: {input.EquityCardId}, " +
                                    $"升级条件: {equityCard.UpgradationConductId}");
                            }
                            else
                            {
                                // 需要重置订单并允许变更选项
                                _orderManager.ResetUpgradedOrder(order);
                                // This runs after the order reset, and the goods are then saved
                                // before the order itself.
                                _orderGoodsManager.AllowChanges(order);
                                await _orderGoodsRepository.UpdateManyAsync(order.Goods);
                                await _ordersRepository.UpdateAsync(order);
                            }
                        }
                    }
                    // On success the result carries only the site fields filled in earlier.
                    return result;

                }
                catch (Exception e)
                {
                    // Undoes the card record through its LoggingMessage, then marks the code
                    // loaded before the locks as Failed. A new exception is then thrown carrying
                    // result.Message, which holds the text set before the throw, or nothing if the
                    // exception came from another call.
                    await _equityCardRecordsAppService.RollbackEquityCardRecordsUpdateAsync(resultequity?.LoggingMessage);
                    _equityCardExchangeManager.UpdateStatus(exchange, EquityCardExchangeStatus.Failed);
                    throw new Exception(result.Message);
                }
                finally
                {
                    // Releases the user-and-card lock on every path. The code lock is released
                    // when the try block's scope ends, and the per-user lock when the outer using
                    // block ends.
                    redLock.Dispose();
                }


            }
        }
    }
}
