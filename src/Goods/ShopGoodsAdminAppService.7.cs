using System.Linq.Expressions;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Site.Site;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Goods.Dto;
using QuaviNia.XTime.Shop.Goods.Manager;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Site.ES.Dto;
using QuaviNia.XTime.Site.Site.Dtos;

namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 后台管理商品服务
    /// </summary>
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {

    }
}
