using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaviNia.XTime.Shop.Goods;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing
{
    public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
    {
        private IGoodsRepository _repository_shopGoods => _goodsRepository;
        private IGoodsSkuRepository _repository_goodsSku => _goodsSkuRepository;
        private IMarketingActivityGoodsRepository _repository_marketingActivityGoods => _marketingActivityGoodsRepository;

        /// <summary>
        /// The JSON object with key set to value (added or replaced); empty or null JSON is a new object.
        /// </summary>
        private static string SetPropertyValue(string json, string key, int value)
        {
            var jObject = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            jObject[key] = value;
            return jObject.ToString(Formatting.None);
        }

        /// <summary>
        /// Refuses the change: a SKU of it is already in another promotion of the period.
        /// </summary>
        private static void AlarmSJ() => throw new AbpException("已经存在进行SKU商品重复参加活动。");

        /// <summary>
        /// Refuses the change: a goods of it is already in another promotion of the period.
        /// </summary>
        private static void AlarmMC() => throw new AbpException("已经存在进行商品重复参加活动。");
    }
}
