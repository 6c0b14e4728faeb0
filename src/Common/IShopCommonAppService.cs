using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Common;

/// <summary>
/// Shop-wide flows: the after-sale refund the system opens when the mall purchase of a paid total order fails.
/// </summary>
public interface IShopCommonAppService : IApplicationService
{
    Task<string> ShopDistributionOrderAfterSalesAsync(Guid shopTotalOrderId, string TradeNo);
}
