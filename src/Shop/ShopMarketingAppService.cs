/*
 * Builds exchange-purchase (换购) data for a shop order from the activities running now. The public
 * method loads active Exchange activities and has the order service validate the order's SKUs.
 * MarketingGoods pairs each checked SKU with an AllGoods activity and gives up with an empty list
 * when a SKU would be paired twice. MarketingsExtraBuyGoods takes such pairs, with the activity
 * list and checked SKUs they came from, and builds one group per activity with a priced line per
 * SKU. Each method logs and swallows its own exceptions and returns the result it holds at that
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Domain;


namespace QuaviNia.XTime.Shop.Shop
{
    /// <summary>
    /// Requires an authenticated caller for every method of the service.
    /// </summary>
    [Authorize]

    public class ShopMarketingAppService : ApplicationService, IShopMarketingAppService
    {
        private readonly ILogger<ShopMarketingAppService> _logger;
        private readonly IMarketingRepository _marketingRepository;
        private readonly IMarketingActivityGoodsRepository _marketingActivityGoodsRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly IGoodsSkuRepository _skuRepository;
        private readonly IShopOrdersAppService _shopOrdersAppService;
        public ShopMarketingAppService(ILogger<ShopMarketingAppService> logger, IMarketingRepository marketingRepository,
            IMarketingActivityGoodsRepository marketingActivityGoodsRepository, IGoodsRepository goodsRepository,
            IGoodsSkuRepository skuRepository, IShopOrdersAppService shopOrdersAppService)
            
        {
            _logger = logger;
            _marketingRepository = marketingRepository;
            _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
            _goodsRepository = goodsRepository;
            _skuRepository = skuRepository;
            _shopOrdersAppService = shopOrdersAppService;
        }


        /// <summary>
        /// 换购商品列表
        /// </summary>
        /// <returns></returns>
        [UnitOfWork, RemoteService(isEnabled: false)]
        public async Task<PagedResultDto<ShopMarketingExtraBuyPageResponseDto>> ObtainShopMarketingExtraBuyPageFunctionAsync(ShopMarketingExtraBuyPageRequestDto input)
        {
            // Created empty and returned unchanged on every path, whether or not an activity
            // matches or the SKU check throws.
            PagedResultDto<ShopMarketingExtraBuyPageResponseDto> response = new PagedResultDto<ShopMarketingExtraBuyPageResponseDto>();
            try
            {
                //获取活动列表
                var MarketingList = await _marketingRepository.GetListAsync(x => x.Status == ShopMarketingStatus.Normal&& DateTime.Now>=x.StartTime&&DateTime.Now<=x.EndTime&&x.Type== ShopMarketingType.Exchange).ConfigureAwait(false);
                // The SKU check runs only when at least one such activity exists.
                if (MarketingList.Count > 0)
                {
                    //商品校验
                    List<GoodSkuInfoDto> CheckGoodSkus = await _shopOrdersAppService.CheckShopGoodsFunctionAsync(input.ShopOrderGoodsSkuDto, OrderSource.OrderNormal).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // A failure in the query or the SKU check is logged here and not rethrown.
                _logger.LogError(e, "换购商品列表异常！");
            }

            return response;
        }

        /// <summary>
        /// 多活动校验
        /// </summary>
        /// <param name="CheckGoodSkus"></param>
        /// <param name="MarketingList"></param>
        /// <returns></returns>
        private async Task<List<(Guid SkuId, Guid MarketingId)>> MarketingGoods(List<GoodSkuInfoDto> CheckGoodSkus, List<Marketing.Marketing> MarketingList)
        {
            // Stays empty until the loop finishes, so a conflict or an exception returns an empty
            // list.
            List<(Guid SkuId, Guid MarketingId)> response = new List<(Guid SkuId, Guid MarketingId)>();
            try
            {
                List<(Guid SkuId, Guid MarketingId)> marketingGoodsSku = new List<(Guid SkuId, Guid MarketingId)>();
                List<Guid> goodSkuIds = CheckGoodSkus.Select(x => x.SkuId).ToList();
                List<Guid> marketingIds = MarketingList.Select(x => x.Id).ToList();
                var marketingGoodsList = await _marketingActivityGoodsRepository.GetListAsync(x => marketingIds.Contains(x.MarketingId) && goodSkuIds.Contains(x.SkuId) && x.GoodType == ShopMarketingGoodType.Goods).ConfigureAwait(false);

                // Only AllGoods activities add pairs; activities with any other join type add
                // none.
                foreach (var marketing in MarketingList)
                {
                    //商品
                    if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.AllGoods)
                    {
                        foreach (var goodSkuInfo in CheckGoodSkus)
                        {
                            //已经存在
                            if (marketingGoodsSku.Where(x => x.SkuId == goodSkuInfo.SkuId).ToList().Count > 0)
                            {
                                return response;
                            }
                            marketingGoodsSku.Add((goodSkuInfo.SkuId, marketing.Id));
                        }
                    }

                }
                // Reached only when no SKU was paired twice; one AllGoods activity A with SKUs s1
                // and s2 gives (s1,A) and (s2,A).
                response = marketingGoodsSku;

            }
            catch (Exception e)
            {
                // The catch returns the response as it stands, which is still empty here.
                _logger.LogError(e, "校验换购活动商品异常！");
            }
            return response;
        }

        /// <summary>
        /// 换购活动所属商品
        /// </summary>
        private List<ShopMarketingExtraBuyGoodsDto> MarketingsExtraBuyGoods(List<(Guid SkuId, Guid MarketingId)> CheckMarketingExtraBuyGoods, List<Marketing.Marketing> MarketingList,
            List<GoodSkuInfoDto> CheckGoodSkus)
        {
            List<ShopMarketingExtraBuyGoodsDto> response = new List<ShopMarketingExtraBuyGoodsDto>();
            try
            {
                //获取商品对应的营销活动
                List<Guid> orderGoodsMarketingIds = CheckMarketingExtraBuyGoods.Select(x => x.MarketingId).Distinct().ToList();
                foreach (var orderGoodsMarketingId in orderGoodsMarketingIds)
                {
                    // Every MarketingId in the pairs is expected in MarketingList; a missing one
                    // leaves marketing null, and the exception raised when it is used at the
                    // group's creation ends the loop through the catch.
                    var marketing = MarketingList.Where(x => x.Id == orderGoodsMarketingId).FirstOrDefault();
                    List<Guid> orderGoodsSkuIds = CheckMarketingExtraBuyGoods.Where(x => x.MarketingId == orderGoodsMarketingId).Select(x => x.SkuId).ToList();
                    if (orderGoodsSkuIds.Count > 0)
                    {
                        // Includes every checked SKU line whose id is in this group, so a SKU
                        // listed twice yields two entries.
                        List<GoodSkuInfoDto> orderSkus = CheckGoodSkus.Where(x => orderGoodsSkuIds.Contains(x.SkuId)).ToList();
                        if (orderSkus.Count > 0)
                        {
                            // Each group carries the activity's Id and Config alongside its SKU
                            // lines.
                            ShopMarketingExtraBuyGoodsDto shopMarketingExtraBuyGoodsDto = new ShopMarketingExtraBuyGoodsDto() { Id = marketing.Id,Config=marketing.Config };
                            foreach (var skus in orderSkus)
                            {
                                string equityCard = string.Empty;
                                decimal equityCardPrice = 0;
                                decimal skuAllPrice = 0;
                                // Example: Price 10, count 3, equity card price 8 gives
                                // ActualPrice 24, EquityCardPrice 8 and the card serialized to
                                // JSON. Without a card, ActualPrice is 30, EquityCard is empty and
                                // EquityCardPrice is 0.
                                if (skus.EquityCardPrice != null)
                                {
                                    var equityCardPriceInfo = skus.EquityCardPrice;
                                    equityCardPrice = equityCardPriceInfo.Price;
                                    equityCard = JsonConvert.SerializeObject(skus.EquityCardPrice);
                                    skuAllPrice = skus.EquityCardPrice.Price * skus.SkuCount;
                                }
                                else
                                {
                                    skuAllPrice = skus.Price * skus.SkuCount;
                                }
                                // Price keeps the SKU's unit price, while ActualPrice holds the
                                // line total from the branch above.
                                OldShopMarketingExtraBuyGoods oldShopMarketingExtraBuyGoods = new OldShopMarketingExtraBuyGoods()
                                {
                                    GoodsId = skus.GoodsId,
                                    SkuCount = skus.SkuCount,
                                    SkuId = skus.SkuId,
                                    Price = skus.Price,
                                    EquityCard = equityCard,
                                    EquityCardPrice = equityCardPrice,
                                    ActualPrice = skuAllPrice
                                };
                                shopMarketingExtraBuyGoodsDto.OldShopMarketingExtraBuyGoods.Add(oldShopMarketingExtraBuyGoods);
                            }
                            response.Add(shopMarketingExtraBuyGoodsDto);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Groups added before the failure stay in the returned list.
                _logger.LogError(e, "换购活动所属商品异常！");
            }
            return response;
        }
    }
}
