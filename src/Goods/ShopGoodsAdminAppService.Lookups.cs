using System.Linq.Expressions;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Site.Site;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Goods.Manager;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 后台管理商品服务
    /// </summary>
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        private GoodsManager _goodsManager => LazyServiceProvider.LazyGetRequiredService<GoodsManager>();
        private GoodsSKUManager _goodsSkuManager => LazyServiceProvider.LazyGetRequiredService<GoodsSKUManager>();
        private GoodsCategoriesManager _goodsCategoriesManager => LazyServiceProvider.LazyGetRequiredService<GoodsCategoriesManager>();
        private GoodsTagsManager _goodsTagsManager => LazyServiceProvider.LazyGetRequiredService<GoodsTagsManager>();
        private GoodsInfoManager _goodsInfoManager => LazyServiceProvider.LazyGetRequiredService<GoodsInfoManager>();
        private ISitesRepository _sitesRepository => LazyServiceProvider.LazyGetRequiredService<ISitesRepository>();
        private IChannelsRepository _channelRepository => LazyServiceProvider.LazyGetRequiredService<IChannelsRepository>();

        /// <summary>
        /// The tags of the type whose names are among tagNames; none for no names.
        /// </summary>
        private async Task<List<QuaviNia.XTime.Site.Tag.Tags>> SelectTagListAsync(List<string> tagNames, QuaviNia.XTime.Site.Enum.TagType type) =>
            tagNames.IsNullOrEmpty()
                ? new List<QuaviNia.XTime.Site.Tag.Tags>()
                : await _tagsRepository.GetListAsync(x => x.Type == type && tagNames.Contains(x.Name));

        /// <summary>
        /// The SKUs of skuIds already in a promotion of the period (营销期间的商品和规格只能添加一个营销活动): enabled
        /// promotions not yet ended whose time overlaps start to end, with every SKU when they are for all goods,
        /// else with the SKUs they list.
        /// </summary>
        private async Task<List<(Guid marketingId, Guid goodsSkuId)>> CheckMarketingGoodSku(DateTime start, DateTime end, List<Guid> skuIds)
        {
            var now = DateTime.Now;
            var marketings = await _marketingRepository.GetListAsync(x => x.Status == QuaviNia.XTime.Shop.Marketing.MarketingStatus.Enabled
                && x.EndTime > now && x.StartTime <= end && x.EndTime >= start);
            var partIds = marketings.Where(x => x.GoodsJoinType != QuaviNia.XTime.Shop.Enum.ShopMarketingGoodsJoinType.ShopGoodsAll).Select(x => x.Id).ToList();
            var listed = await _marketingActivityGoodsRepository.GetListAsync(x => partIds.Contains(x.MarketingId) && skuIds.Contains(x.SkuId));
            return marketings.Where(x => x.GoodsJoinType == QuaviNia.XTime.Shop.Enum.ShopMarketingGoodsJoinType.ShopGoodsAll)
                .SelectMany(x => skuIds.Select(skuId => (x.Id, skuId)))
                .Concat(listed.Select(x => (x.MarketingId, x.SkuId)))
                .ToList();
        }
    }
}
