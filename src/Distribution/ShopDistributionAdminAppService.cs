/*
 * Loads one order line by id, copies its id and first salesperson into a ShopOrderGoodsDto, and
 * passes that one-item list with the line's site code to IShopDistributionAppService's rollback.
 * The method runs in a unit of work and is not exposed as a remote service.
 */
using Microsoft.AspNetCore.Authorization;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// Takes back the distribution commissions of a refunded order line.
/// </summary>
[Authorize]
public class ShopDistributionAdminAppService : ApplicationService, IShopDistributionAdminAppService
{
    private readonly IOrderGoodsRepository _orderGoodsRepository;
    private readonly IShopDistributionAppService _shopDistributionAppService;

    public ShopDistributionAdminAppService(IOrderGoodsRepository orderGoodsRepository, IShopDistributionAppService shopDistributionAppService)
    {
        _orderGoodsRepository = orderGoodsRepository;
        _shopDistributionAppService = shopDistributionAppService;
    }

    /// <summary>
    /// 分销佣金回滚（退款）: the rollback of the line on its site (IShopDistributionAppService). An unknown line
    /// throws EntityNotFoundException.
    /// </summary>
    [RemoteService(false)]
    [UnitOfWork]
    public virtual async Task ShopDistributionCommissionRollBackAsync(Guid orderGoodsId)
    {
        var orderGoods = await _orderGoodsRepository.GetAsync(orderGoodsId).ConfigureAwait(false);
        // Only Id and FirstDistributionUserId are copied from the line; every other DTO field
        // stays at its default.
        var orderGoodsDto = new ShopOrderGoodsDto { Id = orderGoods.Id, FirstDistributionUserId = orderGoods.FirstDistributionUserId };
        // The site code comes from the loaded line, not from the caller.
        await _shopDistributionAppService.ShopDistributionCommissionRollBackAsync(new List<ShopOrderGoodsDto> { orderGoodsDto }, orderGoods.SiteCode).ConfigureAwait(false);
    }
}
