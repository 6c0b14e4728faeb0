using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes a group solitaire's SKUs; the caller saves them through IGroupSolitaireGoodsRepository.
/// </summary>
public class GroupSolitaireGoodsManager : DomainService
{
    public Task<GroupSolitaireGoods> CreateAsync(string siteCode, Guid groupSolitaireId, Guid goodsId, string goodsName, Guid skuId, string skuName) =>
        Task.FromResult(new GroupSolitaireGoods { SiteCode = siteCode, GroupSolitaireId = groupSolitaireId, GoodsId = goodsId, GoodsName = goodsName, SkuId = skuId, SkuName = skuName });
}
