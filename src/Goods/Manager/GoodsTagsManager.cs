using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Goods.Manager;

/// <summary>
/// Makes a goods' tag links; the caller saves them through IGoodsTagsRepository.
/// </summary>
public class GoodsTagsManager : DomainService
{
    public Task<List<GoodsTags>> CreateManyAsync(Guid goodsId, List<(Guid Id, string Name)> tags) =>
        Task.FromResult(tags.Select(tag => new GoodsTags { GoodsId = goodsId, TagId = tag.Id, TagName = tag.Name }).ToList());
}
