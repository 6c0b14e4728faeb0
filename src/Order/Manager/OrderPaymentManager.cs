using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes the rows of payments the payment service reports; the caller saves them through IOrderPaymentsRepository.
/// </summary>
public class OrderPaymentManager : DomainService
{
    public Task<OrderPayments> CreateAsync(Guid totalOrderId, string tradeNo, int amount, PaymentStatus status, DateTime payTime) =>
        Task.FromResult(new OrderPayments { TotalOrderId = totalOrderId, TradeNo = tradeNo, Amount = amount, Status = status, PayTime = payTime });
}
