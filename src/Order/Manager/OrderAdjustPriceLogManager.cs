using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes the log row of an admin's price change; the caller saves it through IOrderAdjustPriceLogRepository.
/// </summary>
public class OrderAdjustPriceLogManager : DomainService
{
    public Task<OrderAdjustPriceLog> CreateAsync(string siteCode, Guid orderId, string orderNo, decimal beforeMoney, decimal afterMoney, Guid? userId) =>
        Task.FromResult(new OrderAdjustPriceLog
        {
            SiteCode = siteCode,
            OrderId = orderId,
            OrderNo = orderNo,
            BeforeMoney = beforeMoney,
            AfterMoney = afterMoney,
            UserId = userId
        });
}
