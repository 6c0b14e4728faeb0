/*
 * Handles a signed-in shopper's reviews of goods from their orders: creating a review, listing and
 * reading their own reviews, changing a review's flags or status, and listing order goods still
 * open for review. Queries on orders, goods, after-sales records and reviews filter on
 * CurrentUser.Id, either directly or through the user's own order ids. Creating a review and the
 * not-reviewed list apply the same eligibility gate: a completed order inside the 14-day window,
 * no prior review, and no blocking after-sales record. Entities are built and changed through
 * OrderGoodsReviewsManager and then saved with the review repository. Each of the five service
 * methods catches any exception, logs it and returns an empty or default response instead of
 * throwing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrderGoodsReviews;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 商品评价
    /// </summary>
    [Authorize]
    public class ShopOrderGoodsReviewsAppService : ApplicationService, IShopOrderGoodsReviewsAppService
    {
        /// <summary>
        /// Injected repositories and the domain manager; the service keeps no other state, so every
        /// call reads fresh data through these.
        /// </summary>
        private readonly IOrderGoodsReviewsRepository _orderGoodsReviewsRepository;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;
        private readonly OrderGoodsReviewsManager _orderGoodsReviewsManager;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly ILogger<ShopOrderGoodsReviewsAppService> _logger;
        private readonly ISitesRepository _sitesRepository;
        private readonly IChannelsRepository _channelRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IUserExtendsRepository _userExtendsRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="orderGoodsReviewsRepository"></param>
        /// <param name="ordersRepository"></param>
        /// <param name="afterSalesOrdersRepository"></param>
        /// <param name="orderGoodsReviewsManager"></param>
        /// <param name="orderGoodsRepository"></param>
        /// <param name="logger"></param>
        /// <param name="sitesRepository"></param>
        /// <param name="channelRepository"></param>
        /// <param name="usersRepository"></param>
        /// <param name="userExtendsRepository"></param>
        public ShopOrderGoodsReviewsAppService(IOrderGoodsReviewsRepository orderGoodsReviewsRepository,
            IOrdersRepository ordersRepository,
            IAfterSalesOrdersRepository afterSalesOrdersRepository,
            OrderGoodsReviewsManager orderGoodsReviewsManager,
            IOrderGoodsRepository orderGoodsRepository,
            ILogger<ShopOrderGoodsReviewsAppService> logger,
            ISitesRepository sitesRepository,
            IChannelsRepository channelRepository,
            IUsersRepository usersRepository,
            IUserExtendsRepository userExtendsRepository)
        {
            _orderGoodsReviewsRepository = orderGoodsReviewsRepository;
            _ordersRepository = ordersRepository;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _orderGoodsReviewsManager = orderGoodsReviewsManager;
            _orderGoodsRepository = orderGoodsRepository;
            _logger = logger;
            _sitesRepository = sitesRepository;
            _channelRepository = channelRepository;
            _usersRepository = usersRepository;
            _userExtendsRepository = userExtendsRepository;
        }

        /// <summary>
        /// 创建评价
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsMetadataEnabled = false)]
        public async Task<CreateShopOrderGoodsReviewsResponseDto> CreateShopOrderGoodsReviewsAsync(CreateShopOrderGoodsReviewsRequestDto input)
        {
            // Starts as the failure result. Each early return below hands back this same object,
            // so a caller cannot tell which check rejected the request, only that Result was not
            // set.
            CreateShopOrderGoodsReviewsResponseDto response = new CreateShopOrderGoodsReviewsResponseDto();

            // The checks run in this order: owned order, Complete status, 14-day window after
            // FinishTime, blocking after-sales record, owned order item, no prior review. A
            // FinishTime of DateTime.MinValue skips the window check here. Example: an order
            // finished 10 days ago has FinishTime+14 four days ahead and passes; one finished 15
            // days ago is a day past and is rejected.
            try
            {
                // Matching CreatorId as well as Id makes another user's order look the same as a
                // missing one. The after-sales lookup that follows takes only the first matching
                // record for this item. That record blocks the review unless its status is
                // NoRefund, Closed, Withdraw or Refuse, and a Closed record still blocks when its
                // type is RefundOnly or ReturnAndRefund. So Refuse allows a review, but Closed
                // with RefundOnly does not.
                var order =  await _ordersRepository.FindAsync(x => x.Id == input.OrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);

                //订单不存在
                if (order == null) return response;

                //1、订单状态已完成，需要判断完成时间
                if (order.Status != OrderStatus.Complete) return response;

                //完成后一定时间内才可以评价-已完成订单，需要判断完成时间，14天内（跟小程序订单过掉提示的14天匹配）
                if (order.FinishTime != DateTime.MinValue && order.FinishTime.AddDays(14) < DateTime.Now) return response;

                //售后订单
                var shopAfterSalesOrder = (await _afterSalesOrdersRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x =>
                    x.CreatorId == CurrentUser.Id && x.ShopOrderGoodsId == input.OrderGoodsId && x.OrderId == input.OrderId);

                //2、不存在售后订单，可以评价；
                if (shopAfterSalesOrder != null)
                {
                    //存在售后订单，但是不是  0 草稿、11 关闭、12 撤回、5 拒绝 状态，不能评价；
                    if (shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.NoRefund &&
                        shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.Closed &&
                        shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.Withdraw &&
                        shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.Refuse)
                        return response;

                    //存在售后订单，售后是  11 关闭，且类型是退款/退货退款（1,2），不能评价；
                    if (shopAfterSalesOrder.AfterSaleStatus == AfterSaleStatus.Closed &&
                        (shopAfterSalesOrder.AfterSaleType == AfterSaleType.RefundOnly || shopAfterSalesOrder.AfterSaleType == AfterSaleType.ReturnAndRefund))
                        return response;
                }

                //订单商品
                var ordersGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x =>
                    x.Id == input.OrderGoodsId && x.OrderId == input.OrderId && x.UserId == CurrentUser.Id);
                // The item must belong to both this order and this user. It also supplies the
                // goods and SKU snapshot that is copied into the review.
                if (ordersGoods == null) return response;

                //3、已经评价，不能评价；
                var checkShopOrderGoodsReviews = (await _orderGoodsReviewsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.UserID == CurrentUser.Id && x.ShopOrderGoodsId == input.OrderGoodsId && x.OrderId == input.OrderId);
                // Only one review is allowed per user, order and item. An existing review makes a
                // repeated submit return the default response.
                if (checkShopOrderGoodsReviews != null) return response;

                string images = string.Empty;
                // Image entries are stored as one comma-separated string: ["a.jpg","b.jpg"]
                // becomes "a.jpg,b.jpg". A null or empty list leaves the string empty, because
                // null?.Count > 0 evaluates to false.
                if (input.Images?.Count > 0) images = string.Join(",", input.Images);

                //头像
                string avatar = string.Empty;

                // Loads the user record by the current id. If no record is found, no review is
                // created.
                var users = await _usersRepository.GetListAsync(x => x.Id == CurrentUser.Id).ConfigureAwait(false);
                var user = users.FirstOrDefault();
                if (user == null) return response;

                //获取头像
                var userExtend  = await _userExtendsRepository.FindAsync(x => x.UserId == user.Id).ConfigureAwait(false);
                // A missing extended profile leaves the avatar empty rather than stopping
                // creation.
                if (userExtend != null) avatar = userExtend.Avatar;

                //订单评价
                var shopOrderGoodsReviews =  await _orderGoodsReviewsManager.CreateAsync(input.SiteCode, input.ChannelCode,
                    order.TotalOrderId,input.OrderId, input.OrderGoodsId, input.Message, images, input.Video, input.Star,
                    input.IsAnonymous, input.IsHidden, CurrentUser.Id!.Value, CurrentUser.Name, avatar, ordersGoods.GoodsId, ordersGoods.GoodsCode,
                    ordersGoods.GoodsName, ordersGoods.SKUId, ordersGoods.SKUCode, ordersGoods.SKUName, ordersGoods.Title, ordersGoods.SKUThumb, ordersGoods.Specifications).ConfigureAwait(false);

                // The manager builds the entity from the request, the order's TotalOrderId and the
                // item snapshot. CurrentUser.Id!.Value throws if the id is null, and the catch
                // turns that into the default response. Result becomes true only after the insert
                // returns.
                await _orderGoodsReviewsRepository.InsertAsync(shopOrderGoodsReviews).ConfigureAwait(false);
                response = new CreateShopOrderGoodsReviewsResponseDto {Result = true};
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the caller receives the failure response
                // instead of an exception.
                _logger.LogError(e, "订单商品评价异常！");
            }

            return response;
        }

        /// <summary>
        /// 我的商品评价列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsMetadataEnabled = false)]
        public async Task<PagedResultDto<ShopOrderGoodsReviewsPageResponseDto>> ShopOrderGoodsReviewsPageAsync(ShopOrderGoodsReviewsPageRequestDto input)
        {
            // The caller gets an empty page when the site or channel code is unknown or when
            // anything throws.
            var response = new PagedResultDto<ShopOrderGoodsReviewsPageResponseDto>();
            try
            {
                // The site and channel lookups act only as existence checks on the two codes from
                // the request.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                if (site == null)
                {
                    return response;
                }
                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
                if (channel == null)
                {
                    return response;
                }
                // Converts the request's page size and skip into the skip/take form that PageBy
                // reads.
                PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };

                var query = await _orderGoodsReviewsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Lists only the caller's reviews for this site and channel whose status is
                // Normal.
                query = query.Where(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode && x.UserID == CurrentUser.Id && x.Status == Status.Normal);
                // Counted before paging, so TotalCount reports all matches while Items holds a
                // single page. The count and the page are fetched as two separate queries.
                var count = query.Count();
                // Sorts newest first, applies the page window, then materializes the result before
                // mapping.
                var data = query.OrderByDescending(x=>x.CreateTime).PageBy(requestDto).ToList();

                var list = data.Select(x =>
                {
                    var res = ObjectMapper.Map<OrderGoodsReviews, ShopOrderGoodsReviewsPageResponseDto>(x);
                    return res;
                }).ToList();

                response = new PagedResultDto<ShopOrderGoodsReviewsPageResponseDto>
                {
                    Items = list,
                    TotalCount = count
                };
            }
            catch (Exception e)
            {

                _logger.LogError(e, "获取我的评价列表异常！");
            }

            return response;
        }

        /// <summary>
        /// 评价详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsMetadataEnabled = false)]
        public async Task<ShopOrderGoodsReviewsResponseDto> GetShopOrderGoodsReviewsAsync(Guid id)
        {
            var response = new ShopOrderGoodsReviewsResponseDto();
            try
            {
                // The id alone is not enough: the review must also belong to the caller and have
                // Normal status. Another user's review or a non-Normal one therefore yields the
                // same empty DTO as a missing id.
                var shopOrderGoodsReviews = await _orderGoodsReviewsRepository.FindAsync(x=>x.Id == id && x.UserID == CurrentUser.Id && x.Status == Status.Normal).ConfigureAwait(false);
                if (shopOrderGoodsReviews == null) return response;
                response = ObjectMapper.Map<OrderGoodsReviews, ShopOrderGoodsReviewsResponseDto>(shopOrderGoodsReviews);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取评价详情异常！");
            }

            return response;
        }

        /// <summary>
        /// 编辑评价
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsMetadataEnabled = false)]
        public async Task<ChangeShopOrderGoodsReviewsResponseDto> ChangeShopOrderGoodsReviewsAsync(Guid id, ChangeShopOrderGoodsReviewsRequestDto input)
        {
            ChangeShopOrderGoodsReviewsResponseDto response = new ChangeShopOrderGoodsReviewsResponseDto();

            try
            {
                // Only the caller's own reviews in Normal status can be edited. Anything else
                // returns the default response unchanged.
                var shopOrderGoodsReviews = await _orderGoodsReviewsRepository.FindAsync(x=>x.Id == id && x.UserID == CurrentUser.Id && x.Status == Status.Normal).ConfigureAwait(false);
                if (shopOrderGoodsReviews == null) return response;

                // Each nullable field works as an optional patch. Null leaves that flag as it is,
                // and a value is applied through the manager.
                if (input.IsAnonymous.HasValue)
                {
                     await _orderGoodsReviewsManager.UpdateIsAnonymous(shopOrderGoodsReviews, input.IsAnonymous.Value).ConfigureAwait(false);
                }

                if (input.IsHidden.HasValue)
                {
                     await _orderGoodsReviewsManager.UpdateIsHidden(shopOrderGoodsReviews, input.IsHidden.Value).ConfigureAwait(false);
                }

                // Status changes only when a value is given and it differs from the current one.
                // Because the lookup already required Normal, this always moves the review away
                // from Normal. After that, the review no longer matches the Normal filter in the
                // list, detail and edit methods.
                if (input.Status != null && shopOrderGoodsReviews.Status != input.Status && shopOrderGoodsReviews.Status == Status.Normal)
                {
                    await _orderGoodsReviewsManager.UpdateStatus(shopOrderGoodsReviews, input.Status.Value).ConfigureAwait(false);
                }

                // The update is saved even when no field changed, so Result true means the review
                // was found and saved, not that anything differed.
                await _orderGoodsReviewsRepository.UpdateAsync(shopOrderGoodsReviews).ConfigureAwait(false);
                response = new ChangeShopOrderGoodsReviewsResponseDto {Result = true};
            }
            catch (Exception e)
            {
                _logger.LogError( e, "评价信息修改异常！");
            }

            return response;
        }

        /// <summary>
        /// 获取订单商品未评价列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsMetadataEnabled = false)]
        public async Task<PagedResultDto<ShopOrderGoodsNotReviewsPageResponseDto>> ShopOrderGoodsNotReviewsPageAsync(ShopOrderGoodsNotReviewsPageRequestDto input)
        {
            var response = new PagedResultDto<ShopOrderGoodsNotReviewsPageResponseDto>();
            try
            {
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                if (site == null)
                {
                    return response;
                }

                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
                if (channel == null)
                {
                    return response;
                }

                // PageIndex is 1-based: PageIndex 3 with PageSize 10 skips 20. PageIndex 1 gives
                // 0, and PageIndex 0 gives -10, which is clamped to 0.
                int skip = (input.PageIndex - 1) * input.PageSize;
                skip = skip > 0 ? skip : 0;
                // count and list stay 0 and empty when there are no eligible orders or items,
                // which produces an empty page.
                int count = 0;
                var list = new List<ShopOrderGoodsNotReviewsPageResponseDto>();

                //获取我已经完结的订单
                var shopOrdersList = await _ordersRepository
                    .GetListAsync(x =>
                x.CreatorId == CurrentUser.Id
                    && x.Status == OrderStatus.Complete && x.FinishTime!= DateTime.MinValue && x.FinishTime.AddDays(14) >= DateTime.Now).ConfigureAwait(false);
                // Eligible orders are the caller's completed orders finished within the last 14
                // days. Unlike creation, a FinishTime of DateTime.MinValue excludes the order
                // here.
                if (shopOrdersList.Any())
                {
                    //获取订单商品
                    var orderIds = shopOrdersList.Select(x => x.Id).ToList();

                    // Loads every item of those orders, then narrows the set with two exclusion
                    // lists before counting and paging.
                    var shopOrderGoods = await _orderGoodsRepository.GetListAsync(x => orderIds.Contains(x.OrderId)).ConfigureAwait(false);
                    if (shopOrderGoods.Any())
                    {
                        //去除已经评价的订单
                        var shopOrderGoodsReviewsList = await _orderGoodsReviewsRepository
                            .GetListAsync(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode && x.UserID == CurrentUser.Id &&
                                orderIds.Contains(x.OrderId)).ConfigureAwait(false);
                        // Reviewed items are removed by item id. Reviews are filtered by site and
                        // channel code while orders and items are not, so an item reviewed under
                        // another site or channel stays in this list.
                        if (shopOrderGoodsReviewsList.Any())
                        {
                            //获取已经评价的订单商品
                            var shopOrderGoodsIds = shopOrderGoodsReviewsList.Select(x=>x.ShopOrderGoodsId).ToList();
                            shopOrderGoods = shopOrderGoods.Where(x=>!shopOrderGoodsIds.Contains(x.Id)).ToList();
                        }

                        //售后, 1、存在售后订单，但是不是  0 草稿、11 关闭、12 撤回、5 拒绝 状态,已经售后不能评价；2、存在售后订单，售后是  11 关闭，且类型是退款/退货退款（1,2）,已经售后不能评价；
                        //除此之外均可
                        var shopAfterSalesOrder = await _afterSalesOrdersRepository
                            .GetListAsync(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode && x.CreatorId == CurrentUser!.Id &&
                                              orderIds.Contains(x.OrderId)).ConfigureAwait(false);

                        // Unlike creation, which checks only the first after-sales record for an
                        // item, this checks every record for these orders. Any single blocking
                        // record removes its item.
                        if (shopAfterSalesOrder.Any())
                        {
                            var shopOrderGoodsIds = new List<Guid>();

                            //售后订单状态1
                            foreach (var item in shopAfterSalesOrder)
                            {
                                // Same rule as creation: a status outside NoRefund, Closed,
                                // Withdraw and Refuse blocks the item.
                                if (item.AfterSaleStatus != AfterSaleStatus.NoRefund &&
                                    item.AfterSaleStatus != AfterSaleStatus.Closed &&
                                    item.AfterSaleStatus != AfterSaleStatus.Withdraw &&
                                    item.AfterSaleStatus != AfterSaleStatus.Refuse)
                                {
                                    shopOrderGoodsIds.Add(item.ShopOrderGoodsId);
                                }

                                // A Closed record still blocks when its type is RefundOnly or
                                // ReturnAndRefund. One record cannot be added twice, because the
                                // previous test never matches Closed.
                                if (item.AfterSaleStatus == AfterSaleStatus.Closed &&
                                    (item.AfterSaleType == AfterSaleType.RefundOnly || item.AfterSaleType == AfterSaleType.ReturnAndRefund))
                                {
                                    shopOrderGoodsIds.Add(item.ShopOrderGoodsId);
                                }
                            }

                            shopOrderGoods = shopOrderGoods.Where(x => !shopOrderGoodsIds.Contains(x.Id)).ToList();
                        }

                        // Counted after both exclusions, so TotalCount covers the whole filtered
                        // set rather than one page.
                        count = shopOrderGoods.Count();
                        // Paging happens in memory: items are sorted newest first, then skipped
                        // and taken, and only that page is mapped. Example: 25 eligible items with
                        // PageIndex 3 and PageSize 10 return the last 5.
                        list = shopOrderGoods.OrderByDescending(x => x.CreateTime).Skip(skip).Take(input.PageSize).ToList().Select(x =>
                        {
                            var res = ObjectMapper.Map<OrderGoods, ShopOrderGoodsNotReviewsPageResponseDto>(x);
                            return res;
                        }).ToList();
                    }
                }

                response = new PagedResultDto<ShopOrderGoodsNotReviewsPageResponseDto>
                {
                    Items = list,
                    TotalCount = count
                };
            }
            catch (Exception e)
            {
                // Any failure is logged, and the empty page created at the start is returned.
                _logger.LogError(e,"获取订单商品未评价列表异常！");
            }

            return response;
        }
    }
}
