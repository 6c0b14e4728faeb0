using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes the rows of purchases asked of the mall; the caller saves them through
/// ILinkedMallDistributionOrdersRepository.
/// </summary>
public class LinkedMallDistributionOrdersManager : DomainService
{
    public Task<LinkedMallDistributionOrders> CreateAsync(Guid totalOrderId, Guid orderId, string request, string response) =>
        Task.FromResult(new LinkedMallDistributionOrders { TotalOrderId = totalOrderId, OrderId = orderId, Request = request, Response = response });
}
