/*
 * Holds the constructor of the goods admin application service, which requires an authenticated
 * caller through the Authorize attribute. The constructor stores each injected repository, the
 * distributed lock provider, the script runner and the logger in a readonly field, so every part
 * of the class shares the same instances for one service object. It also captures the system
 * parameter list from a static member of SystemParameterAppService rather than from injection.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Medallion.Threading;
using StackExchange.Redis;
using System.Linq.Expressions;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using QuaviNia.XTime.ModuleSvc;
using QuaviNia.XTime.Shop.Customer;
using QuaviNia.XTime.Shop.Goods.Admin;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.RefundRecords;
using QuaviNia.XTime.Shop.ShopFreights;
using QuaviNia.XTime.Shop.Supplier;
using QuaviNia.XTime.Shop.WriteOff;
using QuaviNia.XTime.Site.Common.Admin;
using QuaviNia.XTime.Site.Common.Admin.Dtos;

namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 商品
    /// </summary>
    [Authorize]
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        /// <summary>
        /// 商品仓储
        /// </summary>
        private readonly IRepository<Goods, Guid> _goodsRepository;
        /// <summary>
        /// spu
        /// </summary> 
        private readonly IRepository<GoodsInfo, Guid> _goodsInfoRepository;
        /// <summary>
        /// sku
        /// </summary>
        private readonly IRepository<GoodsSKU, Guid> _goodsSkuRepository;
        /// <summary>
        /// 商品标签
        /// </summary>
        private readonly IRepository<GoodsTags, Guid> _goodsTagsRepository;
        /// <summary>
        /// 商品规格
        /// </summary>
        private readonly IRepository<GoodsSpec, Guid> _goodsSpecRepository;
        /// <summary>
        /// 商品分类
        /// </summary>
        private readonly IRepository<GoodsCategories, Guid> _goodsCategoriesRepository;
        /// <summary>
        /// 订单商品
        /// </summary>
        private readonly IRepository<OrdersItem, Guid> _ordersItemRepository;

        /// <summary>
        /// 供应商仓储
        /// </summary>
        private readonly IRepository<Supplier.Supplier, Guid> _supplierRepository;
        /// <summary>
        /// 退款记录仓储
        /// </summary>
        private readonly IRepository<RefundRecord, Guid> _refundRecordRepository;

        /// <summary>
        /// 权益卡维表
        /// </summary>
        private readonly IRepository<EquityCards, Guid> _equityCardsRepository;

        /// <summary>
        /// 标签仓储
        /// </summary>
        private readonly IRepository<QuaviNia.XTime.Site.Tag.Tags, Guid> _tagsRepository;

        /// <summary>
        /// 系统参数配置
        /// </summary>
        private readonly List<SystemParameter> _systemParameters;
        /// <summary>
        /// 活动商品
        /// </summary>
        private readonly IRepository<MarketingActivityGoods> _marketingActivityGoodsRepository;

        /// <summary>
        /// 营销活动
        /// </summary>
        private readonly IRepository<Marketing.Marketing, Guid> _marketingRepository;
        /// <summary>
        /// Repository of write-off codes, keyed by Guid like the other entity repositories here.
        /// </summary>
        private readonly IRepository<WriteOffCode, Guid> _writeOffCodeRepository;
        /// <summary>
        /// Repositories for configuration group, SaaS user configuration, SaaS platform preset and
        /// shop freight entities. Unlike the fields above they drop the Repository suffix, so
        /// search by type when looking for their uses.
        /// </summary>
        private readonly IRepository<SystemConfigGroup, Guid> _systemConfigGroup;
        private readonly IRepository<SaasUserConfig, Guid> _saasUserConfig;
        private readonly IRepository<SaasPlatformPreset, Guid> _saasPlatformPreset;
        private readonly IRepository<ShopFreight, Guid> _shopFreight;

        /// <summary>
        /// Medallion.Threading provider for locks that hold across processes and servers, not only
        /// across threads in this process.
        /// </summary>
        private readonly IDistributedLockProvider _distributedLockProvider;

        /// <summary>
        /// Script runner service from the ModuleSvc namespace. It is injected through the
        /// constructor like the repositories.
        /// </summary>
        private readonly IScriptRunnerService _scriptRunnerService;

        /// <summary>
        /// Typed logger, so its entries are categorised under ShopGoodsAdminAppService.
        /// </summary>
        private readonly ILogger<ShopGoodsAdminAppService> _logger;

        /// <summary>
        /// The dependency injection container supplies every argument by its type, so the order of
        /// the parameters does not have to match the order of the fields. Adding a dependency takes
        /// three matching edits: a field, a parameter and an assignment. A parameter that is never
        /// assigned leaves nothing in the object to use it by.
        /// </summary>
        public ShopGoodsAdminAppService(
            IRepository<Goods, Guid> goodsRepository,
            IRepository<GoodsInfo, Guid> goodsInfoRepository,
            IRepository<GoodsSKU, Guid> goodsSKURepository,
            IRepository<GoodsTags, Guid> goodsTagsRepository,
            IRepository<GoodsSpec, Guid> goodsSpecRepository,
            IRepository<GoodsCategories, Guid> goodsCategoryRepository,
            IRepository<OrdersItem, Guid> ordersItemRepository,
            IRepository<Supplier.Supplier, Guid> supplierRepository,
            IRepository<Marketing.Marketing, Guid> marketingRepository,
            IRepository<MarketingActivityGoods> marketingActivityGoodsRepository,
            IRepository<RefundRecord, Guid> refundRecordRepository,
            IRepository<EquityCards, Guid> equityCardRepository,
            IRepository<QuaviNia.XTime.Site.Tag.Tags, Guid> tagsRepository,
            ICurrentTenant currentTenant, IRepository<WriteOffCode, Guid> writeOffCodeRepository,
            IRepository<SystemConfigGroup, Guid> systemConfigGroup,
            IRepository<SaasUserConfig, Guid> saasUserConfig,
            IRepository<SaasPlatformPreset, Guid> saasPlatformPreset,
            IRepository<ShopFreight, Guid> shopFreight,
            IDistributedLockProvider distributedLockProvider,
            IScriptRunnerService scriptRunnerService,
            ILogger<ShopGoodsAdminAppService> logger
            )
        {
            // Each argument is copied into its field as it was passed, with no null checks. The
            // readonly fields can only be set here, so no service method can swap a repository
            // after construction.
            _goodsRepository = goodsRepository;
            _goodsInfoRepository = goodsInfoRepository;
            _goodsSkuRepository = goodsSKURepository;
            _goodsTagsRepository = goodsTagsRepository;
            _goodsSpecRepository = goodsSpecRepository;
            _goodsCategoriesRepository = goodsCategoryRepository;
            _ordersItemRepository = ordersItemRepository;
            _supplierRepository = supplierRepository;
            _refundRecordRepository = refundRecordRepository;
            _marketingActivityGoodsRepository = marketingActivityGoodsRepository;
            _marketingRepository = marketingRepository;
            _equityCardsRepository = equityCardRepository;
            _tagsRepository = tagsRepository;
            _writeOffCodeRepository = writeOffCodeRepository;
            _systemConfigGroup = systemConfigGroup;
            _saasUserConfig = saasUserConfig;
            _saasPlatformPreset = saasPlatformPreset;
            _shopFreight = shopFreight;
            _distributedLockProvider = distributedLockProvider;
            _scriptRunnerService = scriptRunnerService;
            _logger = logger;


            // The list is not injected. It is read from the static SystemParameterList once, when
            // the service is constructed, and the field keeps that reference for the life of the
            // service. If the static member is later pointed at a new list, this instance does not
            // see it. Changes made inside the same list object are seen, since the field refers to
            // that object.
            _systemParameters = SystemParameterAppService.SystemParameterList;
        }
    }
}
