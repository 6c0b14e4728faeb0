/*
 * Serves shop coupons to signed-in users in four ways: it lists the published coupons a goods item
 * can show, lets a user claim a coupon, pages through the user's claimed coupons, and works out
 * which claimed coupons apply to a set of SKUs. Each coupon has a scope: all goods, specified
 * goods, or goods excluded. Rows linking coupons to goods and SKUs decide which items that scope
 * covers, and both the listing and the applicability methods branch on it. CheckIsReceive turns a
 * coupon's JSON claim limit into a yes or no by counting the user's claims in the current day,
 * week, month or year. The listing and the claim methods both call it. The applicability method
 * ends by stripping SKUs that take part in running marketing activities which forbid coupons.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using QuaviNia.XTime.Shop.Coupon.Manager;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Coupon
{
    /// <summary>
    /// Every endpoint needs an authenticated caller, and the methods read the user's id from
    /// CurrentUser.
    /// </summary>
    [Authorize]
    public class ShopCouponsAppService : ApplicationService, IShopCouponsAppService
    {
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly ICouponsRepository _couponsRepository;
        /// <summary>
        /// Rows tying a coupon to a goods item (GoodsId) and a SKU (SkuId). Whether a row includes
        /// or excludes that item depends on the coupon's ShopGoodsCouponsType.
        /// </summary>
        private readonly ICouponsGoodsRepository _couponsGoodsRepository;
        private readonly IUserCouponsRepository _userCouponsRepository;
        private readonly UserCouponsManager _userCouponsManager;
        private readonly ISitesRepository _sitesRepository;
        private readonly CouponsManager _couponsManager;
        private readonly IMarketingRepository _marketingRepository;
        /// <summary>
        /// Rows naming the SKUs that take part in a marketing activity. They are used to withdraw
        /// coupons from those SKUs.
        /// </summary>
        private readonly IMarketingActivityGoodsRepository _marketingGoodsRepository;
        private readonly ILogger<ShopCouponsAppService> _logger;


        /// <summary>
        /// All collaborators arrive through dependency injection, and the constructor only stores
        /// them.
        /// </summary>
        public ShopCouponsAppService(
            IGoodsSkuRepository goodsSkuRepository,
            IGoodsRepository goodsRepository,
            ICouponsRepository couponsRepository,
            ICouponsGoodsRepository couponsGoodsRepository,
            IUserCouponsRepository userCouponsRepository,
            UserCouponsManager userCouponsManager,
            ISitesRepository sitesRepository,
            CouponsManager couponsManager,
            IMarketingRepository marketingRepository,
            IMarketingActivityGoodsRepository marketingGoodsRepository,
            ILogger<ShopCouponsAppService> logger)
        {
            _goodsSkuRepository = goodsSkuRepository;
            _goodsRepository = goodsRepository;
            _couponsRepository = couponsRepository;
            _couponsGoodsRepository = couponsGoodsRepository;
            _userCouponsRepository = userCouponsRepository;
            _userCouponsManager = userCouponsManager;
            _sitesRepository = sitesRepository;
            _couponsManager = couponsManager;
            _marketingRepository = marketingRepository;
            _marketingGoodsRepository = marketingGoodsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Builds the list of claimable coupons for one goods item. If the caller is signed in, it
        /// adds per-coupon claim status and counts.
        /// </summary>
        [UnitOfWork]
        [RemoteService(isEnabled: false)]
        public async Task<List<GetShopCouponsByGoodsSkuResponseDto>> GetShopCouponsByGoodsSkuAsync(GetShopCouponsByGoodsSkuRequestDto input)
        {
            List<GetShopCouponsByGoodsSkuResponseDto> response = new List<GetShopCouponsByGoodsSkuResponseDto>();
            
            // The goods must exist, otherwise the lookup fails with DataNotExistsErrorException
            // before any coupon is read.
            Goods.Goods shopGoods = (await _goodsRepository.GetListAsync(x=>x.Id == input.GoodsId)).FirstOrDefault();

            if (shopGoods == null)
            {
                throw new DataNotExistsErrorException("shopGoods");
            }

            // The goods' SKUs are loaded up front because their count decides the excluded-goods
            // case further down.
            List<GoodsSKU> shopGoodsSkus = await _goodsSkuRepository.GetListAsync(x => x.GoodsId == input.GoodsId);

            // Only an empty list throws here. A null list gives null?.Count as null, which is not
            // equal to 0.
            if (shopGoodsSkus?.Count == 0)
            {
                throw new DataNotExistsErrorException("shopGoodsSkus");
            }

            // Candidates are coupons inside their release window, in Published status and with
            // RemainderCount above zero. Every later branch filters this one list.
            List<Coupons> shopCoupons = await _couponsRepository.GetListAsync(x => x.ReleaseStartTime <= DateTime.Now && x.ReleaseEndTime >= DateTime.Now && x.Status == ShopCouponsStatus.Published && x.RemainderCount > 0);

            if (shopCoupons.Count > 0)
            {
                // Coupons scoped to all goods apply unconditionally and are mapped straight into
                // the response.
                List<Coupons> shopCouponsAllGoods = shopCoupons.Where(x => x.ShopGoodsCouponsType == ShopGoodsCouponsType.All).ToList();

                if (shopCouponsAllGoods.Count > 0)
                    response.AddRange(ObjectMapper.Map<List<Coupons>, List<GetShopCouponsByGoodsSkuResponseDto>>(shopCouponsAllGoods));
                
                List<Coupons> shopCouponsSpecified = shopCoupons.Where(x => x.ShopGoodsCouponsType == ShopGoodsCouponsType.Specified).ToList();
                
                if (shopCouponsSpecified.Count > 0)
                {
                    // The link rows for every specified-goods coupon are fetched in one query and
                    // then grouped in memory per coupon.
                    List<Guid> shopCouponsIds = shopCouponsSpecified.Select(x => x.Id).ToList();
                    
                    List<CouponsGoods> shopCouponsGoods = await _couponsGoodsRepository.GetListAsync(x=>shopCouponsIds.Contains(x.CouponsId));

                    foreach (Coupons item in shopCouponsSpecified)
                    {
                        // A specified coupon is offered only if at least one of its link rows
                        // names this goods item.
                        List<CouponsGoods> shopCouponsSpecifiedGoods = shopCouponsGoods.Where(x=>x.CouponsId == item.Id && x.GoodsId == input.GoodsId).ToList();
                        
                        if (shopCouponsSpecifiedGoods.Count > 0)
                            response.Add(ObjectMapper.Map<Coupons,GetShopCouponsByGoodsSkuResponseDto>(item));
                    }
                }

                // Excluded-goods coupons are shown unless every SKU of this goods item is
                // excluded.
                List<Coupons> shopCouponsNotAvailable = shopCoupons.Where(x => x.ShopGoodsCouponsType == ShopGoodsCouponsType.NotAvailable).ToList();
                
                if (shopCouponsNotAvailable.Count > 0)
                {
                    List<Guid> shopCouponsIds = shopCouponsNotAvailable.Select(x => x.Id).ToList();
                    
                    List<CouponsGoods> shopCouponsGoods = await _couponsGoodsRepository.GetListAsync(x=>shopCouponsIds.Contains(x.CouponsId));

                    foreach (Coupons item in shopCouponsNotAvailable)
                    {
                        // Counts the exclusion rows for this coupon and this goods item. For
                        // example, with 3 SKUs and 1 exclusion row the coupon is still shown; with
                        // 3 rows it is hidden.
                        List<CouponsGoods> shopCouponsNotAvailableGoods = shopCouponsGoods.Where(x=>x.CouponsId == item.Id && x.GoodsId == input.GoodsId).ToList();
                        
                        if (shopCouponsNotAvailableGoods.Count == 0)
                            response.Add(ObjectMapper.Map<Coupons,GetShopCouponsByGoodsSkuResponseDto>(item));
                        else if(shopCouponsNotAvailableGoods.Count != shopGoodsSkus.Count)
                            response.Add(ObjectMapper.Map<Coupons,GetShopCouponsByGoodsSkuResponseDto>(item));
                    }
                }
            }

            // Claim details are filled in only for a signed-in user with a non-empty id. Anonymous
            // callers get the bare coupon list.
            if (response.Count > 0&&CurrentUser.Id != null&&CurrentUser.Id != Guid.Empty)
            {
                DateTime now = DateTime.Now;
                
                // Only the user's unused coupons whose validity window contains now are loaded.
                // Claim limits here therefore count those claims only, while
                // ShopCouponsReceiveAsync counts every claim of the coupon.
                List<UserCoupons> userCouponsList = await _userCouponsRepository.GetListAsync(x => x.UserId == CurrentUser.Id&&x.ValidityStartTime <= now&&x.ValidityEndTime >= now&&x.IsUsed == false);
                    
                foreach (GetShopCouponsByGoodsSkuResponseDto item in response)
                {
                    List<UserCoupons> userCoupons = userCouponsList.Where(x => x.CouponsId == item.Id).ToList();
                    
                    // With no ReceiveLimit the coupon keeps whatever IsReceive value the mapping
                    // produced.
                    if (!string.IsNullOrEmpty(item.ReceiveLimit))
                    {
                        item.IsReceive=CheckIsReceive(item.ReceiveLimit, userCoupons);
                    }

                    // ReceiveCount is the number of the user's currently valid, unused copies of
                    // this coupon.
                    item.ReceiveCount = userCoupons.Count();
                }
            }
            
            return response;
        }

        /// <summary>
        /// Decides whether one more claim is allowed. It parses the coupon's ReceiveLimit JSON and
        /// compares LimitCount with the claims created in the current period.
        /// </summary>
        [UnitOfWork]
        private bool CheckIsReceive(string ReceiveLimitParam,List<UserCoupons> userCoupons)
        {
                // Starts from allowed, so an empty limit or a limit type with no matching case
                // allows the claim.
                bool IsReceive = true;
                if (!string.IsNullOrEmpty(ReceiveLimitParam))
                {
                    ReceiveLimitDto ReceiveLimit = JsonConvert.DeserializeObject<ReceiveLimitDto>(ReceiveLimitParam);
                    
                    switch (ReceiveLimit.Type)
                    {
                        case LimitPurchaseType.LimitAll:

                            // Blocks when the claims already reach the limit. For example,
                            // LimitCount 2 with 2 claims gives false, and with 1 claim gives true.
                            if (ReceiveLimit.LimitCount <= userCoupons.Count)
                            {
                                IsReceive = false;
                            }

                            break;

                        case LimitPurchaseType.LimitDay:

                            // Counts only the claims whose CreateTime falls on today's calendar
                            // date.
                            var userCouponListWithDay = userCoupons.Where(x => x.CreateTime.Date == DateTime.Now.Date)
                                .ToList();

                            if (ReceiveLimit.LimitCount <= userCouponListWithDay.Count)
                            {
                                IsReceive = false;
                            }

                            break;

                        case LimitPurchaseType.LimitWeek:

                            // Maps DayOfWeek so that Monday becomes 0 and Sunday becomes 6. Sunday
                            // is (0+6)%7=6 and Wednesday is (3+6)%7=2, so the week always runs
                            // Monday to Sunday.
                            int daysFromMonday = ((int)DateTime.Now.DayOfWeek + 6) % 7;
                            DateTime startDate = (DateTime.Now.AddDays(-daysFromMonday)).Date;
                            // endDate is the Sunday, and the range is compared on dates, so the
                            // whole of Sunday counts.
                            DateTime endDate = startDate.AddDays(6);

                            var userCouponListWithWeek = userCoupons.Where(x =>
                                x.CreateTime.Date >= startDate && x.CreateTime.Date <= endDate).ToList();

                            if (ReceiveLimit.LimitCount <= userCouponListWithWeek.Count)
                            {
                                IsReceive = false;
                            }

                            break;

                        case LimitPurchaseType.LimitMonth:

                            // First day of the current month. On the 15th, AddDays(-14) lands on
                            // the 1st.
                            DateTime startMonthDate = (DateTime.Now.AddDays(-DateTime.Now.Day + 1)).Date;
                            // Last day of the current month. On March 15, moving to April 15 and
                            // subtracting 15 days gives March 31. On January 31, AddMonths(1)
                            // clamps to February 28 (or 29), and subtracting that many days gives
                            // January 31.
                            DateTime endMonthDate =
                                (DateTime.Now.AddMonths(1).AddDays(-DateTime.Now.AddMonths(1).Day)).Date;

                            var userCouponListWithMonth = userCoupons.Where(x =>
                                x.CreateTime.Date >= startMonthDate && x.CreateTime.Date <= endMonthDate).ToList();

                            if (ReceiveLimit.LimitCount <= userCouponListWithMonth.Count)
                            {
                                IsReceive = false;
                            }

                            break;

                        case LimitPurchaseType.LimitYear:

                            // Counts the claims created in the current calendar year.
                            var userCouponListWithYear =
                                userCoupons.Where(x => x.CreateTime.Year == DateTime.Now.Year).ToList();

                            if (ReceiveLimit.LimitCount <= userCouponListWithYear.Count)
                            {
                                IsReceive = false;
                            }

                            break;
                    }
                }
                
                return IsReceive;
        }

        /// <summary>
        /// Claims one copy of a coupon for the current user. It creates a user coupon and then
        /// updates the coupon's remaining count.
        /// </summary>
        [UnitOfWork]
        [RemoteService(isEnabled: false)]
        public async Task ShopCouponsReceiveAsync(ShopCouponsReceiveRequestDto input)
        {
            // The coupon must be published, inside its release window and still in stock. If not,
            // the lookup fails as not found rather than with a separate reason.
            Coupons shopCoupons = (await _couponsRepository.GetListAsync(x => x.Id == input.Id && x.ReleaseStartTime <= DateTime.Now && x.ReleaseEndTime >= DateTime.Now && x.Status == ShopCouponsStatus.Published && x.RemainderCount > 0)).FirstOrDefault();
            
            if (shopCoupons == null)
            {
                throw new DataNotExistsErrorException("shopCoupons");
            }

            bool IsReceive = true;
            
            if (!string.IsNullOrEmpty(shopCoupons.ReceiveLimit))
            {
                // For the claim limit, every coupon of this template the user has ever claimed
                // counts, including used or expired ones.
                List<UserCoupons> userCouponsList = await _userCouponsRepository.GetListAsync(x=>x.UserId == CurrentUser.Id&&x.CouponsId == shopCoupons.Id);
                
                IsReceive=CheckIsReceive(shopCoupons.ReceiveLimit, userCouponsList);
            }
            
            if (!IsReceive)
            {
                // A reached claim limit surfaces as a ParameterValueErrorException naming
                // IsReceive.
                throw new ParameterValueErrorException("IsReceive");
            }
            
            // The validity window starts at the moment of claiming.
            DateTime validityStartTime = DateTime.Now;
            // With a ValidityType other than the two cases below, the end stays DateTime.MinValue.
            DateTime validityEndTime = DateTime.MinValue;
            switch (shopCoupons.ValidityType)
            {
                case ValidityType.DueDayCount:
                    // Relative validity: for example, a ValidityCount of 7 gives an end exactly
                    // seven days after claiming.
                    validityEndTime = validityStartTime.AddDays(shopCoupons.ValidityCount);
                    break;
                case ValidityType.DueTime:
                    // Absolute validity: every claim ends at the coupon's fixed ValidityTime,
                    // whenever it was claimed.
                    validityEndTime = shopCoupons.ValidityTime;
                    break;
            }

            // Copies the template's display and discount fields onto the user coupon, so later
            // reads of user coupons do not need the template. A missing CouponsCondition becomes
            // 0.
            UserCoupons userCoupon =
                await _userCouponsManager
                    .CreateAsync(shopCoupons.SiteCode, CurrentUser.Id.Value, shopCoupons.Id, shopCoupons.Name,
                        shopCoupons.Synopsis, shopCoupons.CouponsType, shopCoupons.CouponsParam,
                        !shopCoupons.CouponsCondition.HasValue ? 0 : shopCoupons.CouponsCondition.Value,
                        validityStartTime, validityEndTime, shopCoupons.CouponsImage,
                       shopCoupons.ShopGoodsCouponsType
                        );

            await _userCouponsRepository.InsertAsync(userCoupon);

            // The manager adjusts the template's remaining count, and the following update
            // persists that change within the same unit of work.
            await _couponsManager.UpdateRemainderCount(shopCoupons);

            await _couponsRepository.UpdateAsync(shopCoupons);
        }

        /// <summary>
        /// Returns one page of the current user's claimed coupons on a site, optionally filtered by
        /// use state and ordered newest first.
        /// </summary>
        [UnitOfWork]
        [RemoteService(isEnabled: false)]
        public async Task<PagedResultDto<GetUserShopCouponsResponseDto>> GetUserShopCouponsAsync(GetUserShopCouponsRequestDto input)
        {
            PagedResultDto<GetUserShopCouponsResponseDto> response = new PagedResultDto<GetUserShopCouponsResponseDto>();
            
            // The site is looked up only to reject an unknown SiteCode. Its data is not used
            // further.
            Sites site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);

            if (site == null)
            {
                throw new DataNotExistsErrorException("site");
            }

            // Converts the page size and page skip from the request into ABP's paging request for
            // PageBy.
            var requestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            
            IQueryable<UserCoupons> query = await _userCouponsRepository.GetQueryableAsync();
            // Restricts the query to the requested site and the current user before any state
            // filter is added.
            query = query.Where(x => x.SiteCode == input.SiteCode&&x.UserId==CurrentUser.Id);

            // An unlisted CouponUseType applies no state filter and returns all of the user's
            // coupons on the site.
            switch (input.CouponUseType)
            {
                case CouponUseType.Usable:
                    query = query.Where(x => x.ValidityStartTime <= DateTime.Now && x.ValidityEndTime >= DateTime.Now && x.IsUsed == false);
                    break;
                case CouponUseType.Used:
                    query = query.Where(x => x.IsUsed == true);
                    break;
                case CouponUseType.Invalid:
                    // Invalid means unused and already past its end time. Coupons not yet started
                    // and unused fall in neither Usable nor Invalid.
                    query = query.Where(x => x.ValidityStartTime < DateTime.Now && x.ValidityEndTime < DateTime.Now && x.IsUsed == false);
                    break;
            }

            // The total is counted before paging, so TotalCount reflects every matching coupon,
            // not just this page.
            var count = query.Count();
            
            // Paging runs in the query, and mapping to DTOs runs in memory after ToList.
            var list = query.OrderByDescending(x => x.CreateTime).PageBy(requestDto).ToList().Select(
                x =>
                {
                    GetUserShopCouponsResponseDto getItem = ObjectMapper.Map<UserCoupons, GetUserShopCouponsResponseDto>(x);
                    return getItem;
                }).ToList();

            response = new PagedResultDto<GetUserShopCouponsResponseDto>()
            {
                Items = list,
                TotalCount = count,
            };

            return response;
        }

        /// <summary>
        /// Works out which of the user's valid coupons apply to the given SKUs, and which of those
        /// SKUs each coupon covers. It then removes coverage that running coupon-free marketing
        /// activities claim.
        /// </summary>
        [UnitOfWork]
        [RemoteService(isEnabled: false)]
        public async Task<List<GetUserCanUseShopCouponsResponseDto>> GetUserCanUseShopCouponsAsync(GetUserCanUseShopCouponsRequestDto input)
        {
            // At least one SKU id is required.
            if (input.SkuIds==null||input.SkuIds.Count==0)
            {
                throw new ParameterValueErrorException("SkuIds");
            }
            
            List<GetUserCanUseShopCouponsResponseDto> response = new List<GetUserCanUseShopCouponsResponseDto>();
          
            List<GetUserCanUseShopCouponsResponseDto> result = new List<GetUserCanUseShopCouponsResponseDto>();
            
            Sites site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);

            if (site == null)
            {
                throw new DataNotExistsErrorException("site");
            }

            // Each SKU is checked with its own query, and the first missing one aborts the whole
            // call.
            foreach (Guid SkuId in input.SkuIds)
            {
                GoodsSKU shopGoodsSku = (await _goodsSkuRepository.GetListAsync(x => x.Id==SkuId)).FirstOrDefault();
                if(shopGoodsSku==null)
                {
                    throw new DataNotExistsErrorException("shopGoodsSku");
                }
            }
            
            //获取优惠券
            List<UserCoupons> userCoupons = await _userCouponsRepository.GetListAsync(x => x.SiteCode == input.SiteCode && x.ValidityStartTime <= DateTime.Now && x.ValidityEndTime >= DateTime.Now && x.UserId==CurrentUser.Id&&x.IsUsed == false);
            if (userCoupons.Count > 0)
            {
                // Coupons scoped to all goods cover every requested SKU.
                List<UserCoupons> userCouponsAllGoods = userCoupons.Where(x=>x.ShopGoodsCouponsType == ShopGoodsCouponsType.All).ToList();
                //——————————————————————————————————获取店铺有全部商品优惠券——————————————————————————————————————————
                if (userCouponsAllGoods.Count>0)
                {
                    foreach (UserCoupons item in userCouponsAllGoods)
                    {
                        GetUserCanUseShopCouponsResponseDto UseShopCoupons = ObjectMapper.Map<UserCoupons, GetUserCanUseShopCouponsResponseDto>(item);
                        UseShopCoupons.SkuIds = input.SkuIds;

                        result.Add(UseShopCoupons);
                    }
                }

                List<UserCoupons> userCouponsSpecified =
                    userCoupons.Where(x => x.ShopGoodsCouponsType == ShopGoodsCouponsType.Specified).ToList();
                
                //——————————————————————————————————获取__指定商品__可用优惠券——————————————————————————————————————————
                
                if (userCouponsSpecified.Count > 0)
                {
                    // The link rows are keyed by the template id (CouponsId), not by the user
                    // coupon's own id.
                    List<Guid> shopCouponsIds = userCouponsSpecified.Select(x => x.CouponsId).ToList();
                    
                    List<CouponsGoods> shopCouponsGoods = await _couponsGoodsRepository.GetListAsync(x=>shopCouponsIds.Contains(x.CouponsId));

                    foreach (UserCoupons item in userCouponsSpecified)
                    {
                        // Keeps the specified coupon's link rows that name a requested SKU. The
                        // coupon covers just those SKUs.
                        List<CouponsGoods> shopCouponsSpecifiedGoods = shopCouponsGoods.Where(x=>x.CouponsId == item.CouponsId && input.SkuIds.Contains(x.SkuId)).ToList();
                        
                        if (shopCouponsSpecifiedGoods.Count > 0)
                        {
                            GetUserCanUseShopCouponsResponseDto UseShopCoupons =
                                ObjectMapper.Map<UserCoupons, GetUserCanUseShopCouponsResponseDto>(item);
                            UseShopCoupons.SkuIds = shopCouponsSpecifiedGoods.Select(x => x.SkuId).ToList();
                            
                            result.Add(UseShopCoupons);
                        }
                    }
                }
                
                List<UserCoupons> userCouponsNotAvailable =
                    userCoupons.Where(x => x.ShopGoodsCouponsType == ShopGoodsCouponsType.NotAvailable).ToList();
                
                //——————————————————————————————————获取__指定商品不可用__优惠券——————————————————————————————————————————
                
                if (userCouponsNotAvailable.Count > 0)
                {
                    List<Guid> shopCouponsIds = userCouponsNotAvailable.Select(x => x.CouponsId).ToList();
                    
                    List<CouponsGoods> shopCouponsGoods = await _couponsGoodsRepository.GetListAsync(x=>shopCouponsIds.Contains(x.CouponsId));
                    
                    foreach (UserCoupons item in userCouponsNotAvailable)
                    {
                        // Exclusion rows that hit requested SKUs. With none, the coupon covers all
                        // requested SKUs.
                        List<CouponsGoods> shopCouponsNotAvailableGoods = shopCouponsGoods.Where(x=>x.CouponsId == item.CouponsId && input.SkuIds.Contains(x.SkuId)).ToList();
                        
                        if (shopCouponsNotAvailableGoods.Count == 0)
                        {
                            GetUserCanUseShopCouponsResponseDto UseShopCoupons =
                                ObjectMapper.Map<UserCoupons, GetUserCanUseShopCouponsResponseDto>(item);
                            UseShopCoupons.SkuIds = input.SkuIds;

                            result.Add(UseShopCoupons);
                        }
                        else if (shopCouponsNotAvailableGoods.Count != input.SkuIds.Count)
                        {
                            // The loop removes excluded SKUs from a fresh copy of the requested
                            // list.
                            List<Guid> newSkuIds = input.SkuIds.ToList();

                            foreach (CouponsGoods shopCouponsNotAvailableGood in shopCouponsNotAvailableGoods)
                            {
                                newSkuIds.Remove(shopCouponsNotAvailableGood.SkuId);
                            }
                            
                            GetUserCanUseShopCouponsResponseDto UseShopCoupons =
                                ObjectMapper.Map<UserCoupons, GetUserCanUseShopCouponsResponseDto>(item);
                            UseShopCoupons.SkuIds = newSkuIds;

                            result.Add(UseShopCoupons);
                        }
                    }
                }
            }


            // Loads marketing activities that are in progress, inside their time window, and do
            // not allow coupons alongside them.
            List<Marketing.Marketing> marketingList = await _marketingRepository.GetListAsync(x => x.Status == ShopMarketingStatus.InProgress && DateTime.Now>= x.StartTime && DateTime.Now<= x.EndTime && x.UseCoupon == false);

            if (marketingList.Count > 0)
            {
                List<Guid> marketingIds = marketingList.Select(x=>x.Id).ToList();

                // Only activity goods rows marked Effective and matching a requested SKU are
                // loaded, in one query for all activities.
                List<MarketingActivityGoods> marketingGoodsList = await _marketingGoodsRepository.GetListAsync(x=>marketingIds.Contains(x.MarketingId) && x.GoodType == GoodType.Effective && input.SkuIds.Contains(x.SkuId));

                foreach (Marketing.Marketing marketing in marketingList)
                {
                    // One coupon-free activity covering all goods withdraws every coupon, and the
                    // loop stops there.
                    if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.All)
                    {
                        result.Clear();
                        break;
                    }
                    else if (marketing.GoodsJoinType == ShopMarketingGoodsJoinType.Partial)
                    {
                        // For a partial activity, each of its SKUs is removed from the SkuIds of
                        // every coupon that lists it.
                        List<MarketingActivityGoods> marketingGoods = marketingGoodsList.Where(x=>x.MarketingId == marketing.Id).ToList();
                        
                        if (marketingGoods.Count > 0)
                        {
                            foreach (MarketingActivityGoods good in marketingGoods)
                            {
                                List<GetUserCanUseShopCouponsResponseDto> Coupons =
                                    result.Where(x => x.SkuIds.Contains(good.SkuId)).ToList();
                                
                                if (Coupons.Count > 0)
                                {
                                    foreach (GetUserCanUseShopCouponsResponseDto coupon in Coupons)
                                    {
                                        coupon.SkuIds.Remove(good.SkuId);
                                    }
                                }
                            }
                        }
                    }
                }

                // Coupons left with no covered SKU after the marketing pass are dropped from the
                // result.
                if (result.Count > 0)
                {
                    List<GetUserCanUseShopCouponsResponseDto> remove = new List<GetUserCanUseShopCouponsResponseDto>();
                    
                    foreach (GetUserCanUseShopCouponsResponseDto item in result)
                    {
                        if (item.SkuIds.Count == 0)
                        {
                            remove.Add(item);
                        }
                    }
                    // RemoveAll receives the collected list of entries rather than a predicate, so
                    // entries are not removed from result while it is being iterated.
                    result.RemoveAll(remove);
                }
            }
            
            // When no marketing activity applies, the result goes out unchanged from the coupon
            // scope pass.
            response = result;
            
            return response;
        }
    }
}
