using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes the rows of orders placed through a group solitaire; the caller saves them through
/// IGroupSolitaireOrderRepository.
/// </summary>
public class GroupSolitaireOrderManager : DomainService
{
    public Task<GroupSolitaireOrder> CreateAsync(string siteCode, Guid groupSolitaireId, Guid orderId, Guid goodsId, Guid skuId) =>
        Task.FromResult(new GroupSolitaireOrder { SiteCode = siteCode, GroupSolitaireId = groupSolitaireId, OrderId = orderId, GoodsId = goodsId, SkuId = skuId });
}
