/*
 * Admin service for reading and editing reviews of the goods in a shop order. The read method
 * lists each item of an order and attaches its stored review when one exists. The edit method
 * loads one review, hands reply and status changes to the review manager under conditions, then
 * saves the review. Both methods catch and log every exception and return the response they
 * started with, so a failure reaches the caller as an empty list or an unset Result rather than an
 * exception.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Shop.Order.Dto.Admin;
using QuaviNia.XTime.Shop.Order.Manager;
using Volo.Abp.Uow;
namespace QuaviNia.XTime.Shop.Order
{
   
    /// <summary>
    /// Every method of this service requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class ShopOrderGoodsReviewsAdminAppService : ApplicationService, IShopOrderGoodsReviewsAdminAppService
    {
        private readonly ILogger<ShopOrderGoodsReviewsAdminAppService> _logger;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IOrdersRepository _ordersRepository;
        private readonly IOrderGoodsReviewsRepository _orderGoodsReviewsRepository;

        private readonly OrderGoodsReviewsManager _orderGoodsReviewsManager;

        public ShopOrderGoodsReviewsAdminAppService(ILogger<ShopOrderGoodsReviewsAdminAppService> logger, IOrderGoodsRepository orderGoodsRepository, IOrdersRepository ordersRepository, IOrderGoodsReviewsRepository orderGoodsReviewsRepository, OrderGoodsReviewsManager orderGoodsReviewsManager)
        {
       
            _logger = logger;
            _orderGoodsRepository = orderGoodsRepository;
            _ordersRepository = ordersRepository;
            _orderGoodsReviewsRepository = orderGoodsReviewsRepository;
            _orderGoodsReviewsManager = orderGoodsReviewsManager;
        }

        [UnitOfWork]
        public async Task<List<ShopOrderGoodsReviewsResponseDto>> ShopOrderGoodsReviewsAsync(Guid id)
        {
            // This stays empty unless the whole body completes, because the assignment near the
            // end happens only after every item is mapped; an exception mid-loop therefore yields
            // an empty list, never a partial one.
            var response = new List<ShopOrderGoodsReviewsResponseDto>();
            try
            {
                var result = new List<ShopOrderGoodsReviewsResponseDto>();
                // The order is only checked for existence; an unknown id returns an empty list.
                var shopOrders = await _ordersRepository.FindAsync(x => x.Id == id);
                if (shopOrders == null)
                {
                    return response;
                }
                // Deferred query: Any, the id projection and the later ToList each run it against
                // the database.
                var shopOrderGoods = (await _orderGoodsRepository.GetQueryableAsync()).Where(x=>x.OrderId == id);
                if (shopOrderGoods.Any())
                {
                    // Materialised so the review filter below works on a fixed list of item ids.
                    var shopOrderGoodsIds = shopOrderGoods.Select(x => x.Id).ToList();
                    // This stays a deferred query. Each FirstOrDefault below runs it again, and
                    // only the first review per item is used; the items are read first, since the
                    // database serves one open query at a time.
                    var shopOrderGoodsReviewList = (await _orderGoodsReviewsRepository.GetQueryableAsync()).Where(x => shopOrderGoodsIds.Contains(x.ShopOrderGoodsId));
                    foreach (var item in shopOrderGoods.ToList())
                    {
                        // An item with no review still appears, with ShopOrderGoodsReviews left as
                        // the mapper sets it; three items and one review give three DTOs, one of
                        // them filled.
                        var shopOrderGoodsReviews = ObjectMapper.Map<OrderGoods, ShopOrderGoodsReviewsResponseDto>(item);
                        var shopOrderGoodsReview = shopOrderGoodsReviewList.FirstOrDefault(x => x.ShopOrderGoodsId == item.Id);
                        if (shopOrderGoodsReview != null)
                        {
                            shopOrderGoodsReviews.ShopOrderGoodsReviews = ObjectMapper.Map<OrderGoodsReviews, ShopOrderGoodsReviewsDto>(shopOrderGoodsReview);
                        }
                        result.Add(shopOrderGoodsReviews);
                    }
                }
                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取订单商品评价异常！");
            }
            return response;
        }

        [UnitOfWork]
        public async Task<UpdateShopOrderGoodsReviewsResponseDto> UpdateShopOrderGoodsReviewsAsync(Guid id, UpdateShopOrderGoodsReviewsRequestDto input)
        {
            var response = new UpdateShopOrderGoodsReviewsResponseDto();
            try
            {
                // An unknown review id returns the default response without touching anything.
                var shopOrderGoodsReviews = await _orderGoodsReviewsRepository.FindAsync(x=>x.Id== id);
                if (shopOrderGoodsReviews == null)
                {
                    return response;
                }
                // A reply is written only when none exists yet, so an existing reply is never
                // overwritten; an empty string still counts as supplied here.
                if (input.BusinessReplyMessage != null && shopOrderGoodsReviews.BusinessReplyMessage.IsNullOrEmpty())
                {
                    await _orderGoodsReviewsManager.UpdateBusinessReplyMessage(shopOrderGoodsReviews, input.BusinessReplyMessage);
                }
                if (input.Status != null && shopOrderGoodsReviews.Status != input.Status)
                {
                   // Status changes only out of NotShow: a NotShow review takes the requested
                   // status, and a review in any other status keeps its own.
                   if(shopOrderGoodsReviews.Status == XTime.Enum.Status.NotShow)
                    {
                        await _orderGoodsReviewsManager.UpdateStatus(shopOrderGoodsReviews, input.Status.Value);
                    }
                }
               // Saved even when neither branch changed anything, so Result true means the review
               // was found and saved, not that a field changed.
               await _orderGoodsReviewsRepository.UpdateAsync(shopOrderGoodsReviews);
                response = new UpdateShopOrderGoodsReviewsResponseDto
                {
                    Result = true
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "订单商品评价修改异常！");
            }
            return response;

        }

    }
}
