using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Changes order lines; the caller saves them through IOrderGoodsRepository.
/// </summary>
public class OrderGoodsManager : DomainService
{
    public Task UpdateRestockStatusAsync(OrderGoods orderGoods, MarketingFailRestockStatus restockStatus)
    {
        orderGoods.RestockStatus = restockStatus;
        return Task.CompletedTask;
    }
}
