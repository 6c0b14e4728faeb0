using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution;

/// <summary>
/// The system's side of distribution commissions: taking them back when an order line is refunded.
/// </summary>
public interface IShopDistributionAdminAppService : IApplicationService
{
    Task ShopDistributionCommissionRollBackAsync(Guid orderGoodsId);
}
