using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Service.Manager;

/// <summary>
/// Changes points-mall activity goods; the caller saves them through IPointsMallActivityGoodsRepository.
/// </summary>
public class PointsMallActivityGoodsManager : DomainService
{
    /// <summary>One more of the goods has been exchanged.</summary>
    public Task UpdateRemainderCount(PointsMallActivityGoods activityGoods)
    {
        activityGoods.RemainderCount -= 1;
        return Task.CompletedTask;
    }
}
