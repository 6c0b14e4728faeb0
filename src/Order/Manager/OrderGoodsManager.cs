using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Changes order lines; the caller saves them through IOrderGoodsRepository. An equity card's order line is saved
/// here, as its caller keeps only the order.
/// </summary>
public class OrderGoodsManager : DomainService
{
    private readonly IOrderGoodsRepository _orderGoodsRepository;

    public OrderGoodsManager(IOrderGoodsRepository orderGoodsRepository)
    {
        _orderGoodsRepository = orderGoodsRepository;
    }

    /// <summary>The line of the card bought (the buyer's name, member id and phone are not kept on the line).</summary>
    public Task<OrderGoods> CreateEquityCardOrderGoodsAsync(string siteCode, Guid userId, string userName, Marketing.EquityCards card, Guid orderId,
        string orderNo, int count, decimal price, string memberId, string userPhone) =>
        _orderGoodsRepository.InsertAsync(new OrderGoods
        {
            SiteCode = siteCode,
            UserId = userId,
            OrderId = orderId,
            OrderNo = orderNo,
            GoodsId = card.Id,
            GoodsCode = card.Code,
            GoodsName = card.Name,
            Title = card.Name,
            EquityCard = card.Name,
            Count = count,
            NormalCount = count,
            Price = price,
            ActualPrice = price * count,
            TotalMoney = price * count,
            OrderStatus = OrderStatus.WaitForPayment
        });

    public Task UpdateRestockStatusAsync(OrderGoods orderGoods, MarketingFailRestockStatus restockStatus)
    {
        orderGoods.RestockStatus = restockStatus;
        return Task.CompletedTask;
    }
}
