using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Manager;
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
    private readonly ILogger<ShopDistributionAdminAppService> _logger;
    private readonly IOrderGoodsRepository _orderGoodsRepository;
    private readonly IDistributionCommissionRepository _distributionCommissionRepository;
    private readonly UserCommissionsManager _userCommissionsManager;

    public ShopDistributionAdminAppService(ILogger<ShopDistributionAdminAppService> logger,
        IOrderGoodsRepository orderGoodsRepository,
        IDistributionCommissionRepository distributionCommissionRepository,
        UserCommissionsManager userCommissionsManager)
    {
        _logger = logger;
        _orderGoodsRepository = orderGoodsRepository;
        _distributionCommissionRepository = distributionCommissionRepository;
        _userCommissionsManager = userCommissionsManager;
    }

    /// <summary>
    /// 分销佣金回滚（退款）: a line without a first-level referrer (none or Guid.Empty) changes nothing; otherwise every
    /// commission row of the line becomes OutStanding, and each salesperson's positive commissions on it, summed, are
    /// taken off their commission pending settlement on the line's site (a salesperson with no commission row there is
    /// skipped). An unknown line throws EntityNotFoundException.
    /// </summary>
    [RemoteService(false)]
    [UnitOfWork]
    public virtual async Task ShopDistributionCommissionRollBackAsync(Guid orderGoodsId)
    {
        var orderGoods = await _orderGoodsRepository.GetAsync(orderGoodsId).ConfigureAwait(false);
        if (orderGoods.FirstDistributionUserId == null || orderGoods.FirstDistributionUserId == Guid.Empty)
        {
            return;
        }

        var commissions = await _distributionCommissionRepository.GetListAsync(x => x.OrderGoodsId == orderGoodsId).ConfigureAwait(false);
        if (!commissions.Any())
        {
            return;
        }

        _logger.LogInformation("佣金信息回滚(退款)开始，OrderGoodsId:{OrderGoodsId}", orderGoodsId);
        var commissionByUser = new Dictionary<Guid, decimal>();
        foreach (var commission in commissions)
        {
            if (commission.DistributionUserId.HasValue && commission.Commission > 0M)
            {
                commissionByUser[commission.DistributionUserId.Value] =
                    commissionByUser.GetValueOrDefault(commission.DistributionUserId.Value) + commission.Commission;
            }

            commission.SetStatus(ShopCommissionStatus.OutStanding);
        }

        await _distributionCommissionRepository.UpdateManyAsync(commissions).ConfigureAwait(false);

        var updatedUserCommissions = new List<UserCommissions>();
        foreach (var (userId, amount) in commissionByUser)
        {
            var userCommission = await _userCommissionsManager.GetByUserIdSiteCodeAsync(userId, orderGoods.SiteCode).ConfigureAwait(false);
            if (userCommission == null)
            {
                continue;
            }

            updatedUserCommissions.Add(await _userCommissionsManager.UpdatePendingSettlementNoSaveAsync(userCommission, amount * -1).ConfigureAwait(false));
            _logger.LogInformation("佣金信息回滚(退款)，用户待结算佣金扣减，UserId:{UserId},Commission:{Commission}", userId, amount);
        }

        await _userCommissionsManager.UpdateManyAsync(updatedUserCommissions).ConfigureAwait(false);
        _logger.LogInformation("佣金信息回滚(退款)结束，OrderGoodsId:{OrderGoodsId}", orderGoodsId);
    }
}
