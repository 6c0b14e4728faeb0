using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes and changes mall purchase trades; the caller saves them through ILinkedMallProcureGoodsRepository.
/// </summary>
public class LinkedMallProcureGoodsManager : DomainService
{
    public Task<LinkedMallProcureGoods> CreateAsync(string siteCode, string channelCode, string distributionTradeId, Guid totalOrderId, string totalNo, Guid orderId, string no) =>
        Task.FromResult(new LinkedMallProcureGoods
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            DistributionTradeId = distributionTradeId,
            DistributionTradeStatus = DistributionTradeStatus.CREATED,
            TotalOrderId = totalOrderId,
            TotalNo = totalNo,
            OrderId = orderId,
            No = no
        });

    /// <summary>
    /// Sets the state by the mall's name of it; a name the shop does not know throws.
    /// </summary>
    public Task UpdateDistributionTradeStatus(LinkedMallProcureGoods procureGoods, string distributionTradeStatus)
    {
        procureGoods.DistributionTradeStatus = System.Enum.Parse<DistributionTradeStatus>(distributionTradeStatus, true);
        return Task.CompletedTask;
    }

    public Task UpdateReason(LinkedMallProcureGoods procureGoods, string failReason)
    {
        procureGoods.FailReason = failReason;
        return Task.CompletedTask;
    }
}
