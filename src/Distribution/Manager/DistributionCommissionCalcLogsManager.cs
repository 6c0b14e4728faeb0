/*
 * Builds, without saving, the record of one commission settlement: the buyer, order and paid
 * amount, the first- and second-level distributors with their commissions, and the outcome status.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Makes the log row of a commission settlement; the caller saves.
/// </summary>
public class DistributionCommissionCalcLogsManager : DomainService
{
    /// <summary>
    /// The distributor ids and OrderGoodsId accept null, while both commission amounts are always
    /// given; the task is already complete, since nothing is awaited.
    /// </summary>
    public Task<DistributionCommissionCalcLogs> CreateAsync(Guid orderUserId, Guid orderId, Guid? orderGoodsId, decimal orderPayMoney,
        Guid? firstDistributionUserId, decimal firstDistributionCommission, Guid? secondDistributionUserId, decimal secondDistributionCommission,
        ShopDistributionCommissionCalcStatus status) =>
        Task.FromResult(new DistributionCommissionCalcLogs
        {
            OrderUserId = orderUserId,
            OrderId = orderId,
            OrderGoodsId = orderGoodsId,
            OrderPayMoney = orderPayMoney,
            FirstDistributionUserId = firstDistributionUserId,
            FirstDistributionCommission = firstDistributionCommission,
            SecondDistributionUserId = secondDistributionUserId,
            SecondDistributionCommission = secondDistributionCommission,
            Status = status
        });
}
