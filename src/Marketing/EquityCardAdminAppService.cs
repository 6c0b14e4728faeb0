/*
 * An admin service that creates, edits, lists, reads, deletes and changes the status of equity
 * cards. It stores them through a repository and keeps copies for single-card reads in a
 * distributed cache. Create and update shape an EquityCards entity and persist it. Single reads go
 * through SelectFunctionAdminAsync, which fills the cache key Equity_Cards_{id} on a miss by
 * calling GetAdminAsync, a projection of the card joined to its site. Update, delete and status
 * change remove both Equity_Cards_{id} and Equity_Cards_Code_{code} after writing, so the next
 * read reloads from the repository. Delete and status change first look the card up through that
 * cached read and treat an empty Id as not found.
 */
using AlibabaCloud.SDK.Linkedmall20220531;
using AutoMapper;
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Content;
using Volo.Abp.Linq;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Dto.Home;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 权益卡
    /// </summary>
    [Authorize]
    public class EquityCardAdminAppService : ApplicationService, IEquityCardAdminAppService
    {
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly EquityCardsManager _equityCardsManager;
        private readonly ISitesRepository _sitesRepository;
        /// <summary>
        /// Holds EquityCardCacheItems under two key shapes, Equity_Cards_{id} and
        /// Equity_Cards_Code_{code}. This class fills only the id key, but every write path removes
        /// both.
        /// </summary>
        private readonly IDistributedCache<EquityCardCacheItems> _equityCardsCache;
        private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
        private readonly ILogger<EquityCardAdminAppService> _logger;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="equityCardsRepository"></param>
        /// <param name="equityCardsManager"></param>
        /// <param name="sitesRepository"></param>
        /// <param name="equityCardsCache"></param>
        /// <param name="equityCardRecordsRepository"></param>
        /// <param name="logger"></param>
        public EquityCardAdminAppService(
            IEquityCardsRepository equityCardsRepository,
            EquityCardsManager equityCardsManager,
            ISitesRepository sitesRepository,
            IDistributedCache<EquityCardCacheItems> equityCardsCache,
            IEquityCardRecordsRepository equityCardRecordsRepository,
            ILogger<EquityCardAdminAppService> logger)
        {
            _equityCardsRepository = equityCardsRepository;
            _equityCardsManager = equityCardsManager;
            _sitesRepository = sitesRepository;
            _equityCardsCache = equityCardsCache;
            _equityCardRecordsRepository = equityCardRecordsRepository;
            _logger = logger;
        }

        /// <summary>
        /// 创建权益卡
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardsCreateResponseDto> CreateFunctionAdminAsync(EquityCardsCreateRequestDto input)
        {
            // In the manager call below, input.Config is turned into a JSON string with
            // Newtonsoft, so the entity stores text. A null Config becomes the four-character
            // string null, not a null value.
            EquityCardsCreateResponseDto response = new EquityCardsCreateResponseDto();

            //添加数据
            EquityCards entity = await _equityCardsManager.CreateAsync(
                   input.SiteCode,
                   input.Name,
                   input.Code,
                   input.Synopsis,
                   input.BackGroundColor,
                   input.BackGroundImage,
                   input.BackGroundType,
                   input.ValidityType,
                   input.TimeUnit,
                   input.ValidityCount,
                   input.ValidityStartTime,
                   input.ValidityEndTime,
                   input.ServiceMobile,
                   JsonConvert.SerializeObject(input.Config),
                   input.IsCanShared,
                   input.Agreement,
                   input.Status,
                   input.Stock,
                   input.GetType,
                   input.Price,
                   input.TotalPayCount,
                   input.TotalPayMoney,
                   input.TotalPoints,
                   input.LimitCount,
                   input.TargetUrl,
                   input.IsDistribution,
                   input.Sort,
                   input.Ico
                ).ConfigureAwait(false);

            //添加到数据库
            entity = await _equityCardsRepository.InsertAsync(entity).ConfigureAwait(false);

            // The Id comes from the entity returned by InsertAsync. There is no try/catch here, so
            // a failure in the manager or the insert reaches the caller as an exception, unlike
            // the delete and status methods, which log and return a default response.
            response = new EquityCardsCreateResponseDto()
            {
                Id = entity.Id,
                Result = true
            };
            return response;
        }

        /// <summary>
        /// 修改权益卡
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardsUpdateResponseDto> UpdateFunctionAdminAsync(Guid id, EquityCardsUpdateRequestDto input)
        {
            EquityCardsUpdateResponseDto response = new EquityCardsUpdateResponseDto();
            // FindAsync yields null for an unknown id. The caller then gets the
            // default-constructed response, with no Id or Result set and nothing logged.
            var data = await _equityCardsRepository.FindAsync(id).ConfigureAwait(false);
            if (data == null)
            {
                return response;
            }
            // Serialized the same way as in CreateFunctionAdminAsync, so a null Config is stored
            // as the text null.
            string config = JsonConvert.SerializeObject(input.Config);
            // Every setter runs unconditionally, so each input field overwrites the stored value,
            // even when it is null or zero. SiteCode, Code and Ico are not touched by this method.
            data.SetAgreement(input.Agreement);
            data.SetBackGround(input.BackGroundType, input.BackGroundColor, input.BackGroundImage);
            data.SetConfig(config);
            data.SetIsCanShared(input.IsCanShared);
            data.SetName(input.Name);
            data.SetServiceMobile(input.ServiceMobile);
            data.SetStatus(input.Status);
            data.SetStock(input.Stock);
            data.SetSynopsis(input.Synopsis);
            // The get type, price and the three totals are passed together in one call, so any
            // change to how a card is obtained must supply all five values.
            data.SetGetType(
                input.GetType,
                input.Price,
                input.TotalPayCount,
                input.TotalPayMoney,
                input.TotalPoints
                );
            // The validity mode, time unit, count and start and end times are likewise set as one
            // group.
            data.SetValidityType(
                input.ValidityType,
                input.TimeUnit,
                input.ValidityCount,
                input.ValidityStartTime,
                input.ValidityEndTime
                );
            data.SetLimitCount(input.LimitCount);
            data.SetTargetUrl(input.TargetUrl);
            data.SetIsDistribution(input.IsDistribution);
            data.SetSort(input.Sort);

            // The repository is written before the cache keys are removed below. A later
            // SelectFunctionAdminAsync then rebuilds its cache entry from the updated row.
            await _equityCardsRepository.UpdateAsync(data).ConfigureAwait(false);

            response = new EquityCardsUpdateResponseDto()
            {
                Id = data.Id,
                Result = true
            };

            //移除缓存
            await _equityCardsCache.RemoveAsync($"Equity_Cards_{data.Id}").ConfigureAwait(false);
            // data.Code is never changed by this method, so this key names the same entry the card
            // had before the update.
            await _equityCardsCache.RemoveAsync($"Equity_Cards_Code_{data.Code}").ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// 权益卡列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<EquityCardsPageResponseDto>> GetPageFunctionAdminAsync(EquityCardsPageRequestDto input)
        {
            var iqEquityCards = await _equityCardsRepository.GetQueryableAsync().ConfigureAwait(false);
            var iqSites = await _sitesRepository.GetQueryableAsync().ConfigureAwait(false);
            // An inner join on SiteCode against site Code. A card whose SiteCode matches no site
            // is left out of both the page and the total count.
            var iqResult = (from e in iqEquityCards
                            join s in iqSites on e.SiteCode equals s.Code
                            select new
                            {
                                Id = e.Id,
                                SiteCode = e.SiteCode,
                                SiteName = s.Name,
                                Code = e.Code,
                                Name = e.Name,
                                Status = e.Status,
                                Stock = e.Stock,
                                GetType = e.GetType,
                                Price = e.Price,
                                TotalPayCount = e.TotalPayCount,
                                TotalPayMoney = e.TotalPayMoney,
                                TotalPoints = e.TotalPoints,
                                LimitCount = e.LimitCount,
                                ValidityType = e.ValidityType,
                                TimeUnit = e.TimeUnit,
                                ValidityCount = e.ValidityCount,
                                ValidityStartTime = e.ValidityStartTime,
                                ValidityEndTime = e.ValidityEndTime,
                                TargetUrl = e.TargetUrl,
                                Synopsis = e.Synopsis,
                                ServiceMobile = e.ServiceMobile,

                                BackGroundImage = e.BackGroundImage,
                                BackGroundType = e.BackGroundType,
                                BackGroundColor = e.BackGroundColor,
                                IsCanShared = e.IsCanShared,
                                IsDistribution = e.IsDistribution,
                            });
            // An all-zero GUID string is handled the same as a blank site code: no site filter is
            // applied, and cards from every site are listed.
            if (!string.IsNullOrWhiteSpace(input.SiteCode) && input.SiteCode != "00000000-0000-0000-0000-000000000000")
            {
                iqResult = iqResult.Where(x => x.SiteCode == input.SiteCode);
            }
            if (!string.IsNullOrWhiteSpace(input.Name))
            {
                // A substring match, so Name "gold" also matches "Gold Plus" or "Rose gold",
                // depending on the database collation.
                iqResult = iqResult.Where(x => x.Name.Contains(input.Name));
            }
            // These three filters apply only for values above zero, so 0 means no restriction on
            // Status, ValidityType or GetType.
            if (input.Status > 0)
            {
                iqResult = iqResult.Where(x => x.Status == input.Status);
            }
            if (input.ValidityType > 0)
            {
                iqResult = iqResult.Where(x => x.ValidityType == input.ValidityType);
            }
            if (input.GetType > 0)
            {
                iqResult = iqResult.Where(x => x.GetType == input.GetType);
            }

            // Built only to carry SkipCount and MaxResultCount into PageBy. Its Sorting field
            // stays unset, and the order comes from the OrderByDescending calls below.
            PagedAndSortedResultRequestDto pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
            pagedAndSortedResultRequestDto.SkipCount = input.SkipCount;
            pagedAndSortedResultRequestDto.MaxResultCount = input.MaxResultCount;

            System.Collections.Generic.List<EquityCardsPageResponseDto> dto = new System.Collections.Generic.List<EquityCardsPageResponseDto>();
            // Counts the whole filtered set, not the page. For example, with 25 matches, SkipCount
            // 20 and MaxResultCount 10, count is 25 and ps holds 5 rows.
            var count = await AsyncExecuter.LongCountAsync(iqResult.OrderByDescending(x => x.GetType)).ConfigureAwait(false);
            // Sorted only by GetType, highest first. Rows that share a GetType have no further
            // sort key.
            var ps = await AsyncExecuter.ToListAsync(iqResult.OrderByDescending(x => x.GetType).PageBy(pagedAndSortedResultRequestDto)).ConfigureAwait(false);

            // Copies each projected row into the response DTO field by field. Sort and Ico are not
            // part of this projection.
            foreach (var p in ps)
            {
                dto.Add(new EquityCardsPageResponseDto()
                {
                    Id = p.Id,
                    SiteCode = p.SiteCode,
                    SiteName = p.SiteName,
                    Code = p.Code,
                    Name = p.Name,
                    Status = p.Status,
                    Stock = p.Stock,
                    GetType = p.GetType,
                    Price = p.Price,
                    TotalPayCount = p.TotalPayCount,
                    TotalPayMoney = p.TotalPayMoney,
                    TotalPoints = p.TotalPoints,
                    LimitCount = p.LimitCount,
                    ValidityType = p.ValidityType,
                    TimeUnit = p.TimeUnit,
                    ValidityCount = p.ValidityCount,

                    ValidityStartTime = p.ValidityStartTime,
                    ValidityEndTime = p.ValidityEndTime,

                    TargetUrl = p.TargetUrl,
                    Synopsis = p.Synopsis,
                    ServiceMobile = p.ServiceMobile,

                    BackGroundImage = p.BackGroundImage,
                    BackGroundType = p.BackGroundType,
                    BackGroundColor = p.BackGroundColor,

                    IsCanShared = p.IsCanShared,

                    IsDistribution = p.IsDistribution
                });
            }

            // The first argument is the full filtered count from above, which lets the client work
            // out how many pages there are.
            return new PagedResultDto<EquityCardsPageResponseDto>(count, dto);
        }

        /// <summary>
        /// 获取单个权益卡
        /// </summary>
        /// <param name="id">权益卡Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardsDto> SelectFunctionAdminAsync([Required] Guid id)
        {
            // Returned unchanged if anything below throws, so callers get an empty DTO, never
            // null.
            var response = new EquityCardsDto();

            try
            {
                // On a miss, GetAdminAsync builds the item and it is stored with an absolute
                // expiry one year from now. For an unknown id, GetAdminAsync returns an empty item
                // with Id Guid.Empty, and that empty item is cached too. Later reads of that id
                // then report not found until the key is removed.
                var cacheItem = await _equityCardsCache.GetOrAddAsync(
                    $"Equity_Cards_{id}",
                    async () => await GetAdminAsync(id).ConfigureAwait(false),
                    () => new DistributedCacheEntryOptions
                    {
                        AbsoluteExpiration = DateTimeOffset.Now.AddYears(1)
                    }
                ).ConfigureAwait(false);

                response = ObjectMapper.Map<EquityCardCacheItems, EquityCardsDto>(cacheItem);
            }
            catch (Exception e)
            {
                // Errors from the cache, the query or the mapping are logged and swallowed here.
                // Callers such as DeleteFunctionAdminAsync see them only as an Id of Guid.Empty.
                _logger.LogError(e, "获取单个权益卡出现异常");
            }

            return response;
        }

        /// <summary>
        /// 获取权益卡信息（取缓存）
        /// </summary>
        /// <param name="id">权益卡Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardCacheItems> GetAdminAsync([Required] Guid id)
        {
            // Uses the same card-to-site join as the page list but narrowed to one Id. It adds
            // Sort and omits ServiceMobile, so the cached item carries no service mobile.
            var iqEquityCards = await _equityCardsRepository.GetQueryableAsync().ConfigureAwait(false);
            var iqSites = await _sitesRepository.GetQueryableAsync().ConfigureAwait(false);
            var iqResult = (from e in iqEquityCards
                            join s in iqSites on e.SiteCode equals s.Code
                            select new
                            {
                                Id = e.Id,
                                SiteCode = e.SiteCode,
                                SiteName = s.Name,
                                Code = e.Code,
                                Name = e.Name,
                                Status = e.Status,
                                Stock = e.Stock,
                                GetType = e.GetType,
                                Price = e.Price,
                                TotalPayCount = e.TotalPayCount,
                                TotalPayMoney = e.TotalPayMoney,
                                TotalPoints = e.TotalPoints,
                                LimitCount = e.LimitCount,
                                ValidityType = e.ValidityType,
                                TimeUnit = e.TimeUnit,
                                ValidityCount = e.ValidityCount,
                                ValidityStartTime = e.ValidityStartTime,
                                ValidityEndTime = e.ValidityEndTime,
                                TargetUrl = e.TargetUrl,
                                Synopsis = e.Synopsis,
                                BackGroundImage = e.BackGroundImage,
                                BackGroundType = e.BackGroundType,
                                BackGroundColor = e.BackGroundColor,
                                IsCanShared = e.IsCanShared,
                                IsDistribution = e.IsDistribution,
                                Sort = e.Sort,
                            }).Where(x => x.Id == id);

            // If more than one site shares the card's SiteCode, the join yields several rows and
            // only the first is used. If no site matches, result is null.
            var result = await AsyncExecuter.FirstOrDefaultAsync(iqResult).ConfigureAwait(false);
            // The fallback for a missing card or site, with Id left as Guid.Empty.
            // SelectFunctionAdminAsync caches it, and the delete and status methods test that Id.
            var response = new EquityCardCacheItems();
            if (result != null)
            {
                response = new EquityCardCacheItems()
                {
                    Id = result.Id,
                    SiteCode = result.SiteCode,
                    SiteName = result.SiteName,
                    Code = result.Code,
                    Name = result.Name,
                    Status = result.Status,
                    Stock = result.Stock,
                    GetType = result.GetType,
                    Price = result.Price,
                    TotalPayCount = result.TotalPayCount,
                    TotalPayMoney = result.TotalPayMoney,
                    TotalPoints = result.TotalPoints,
                    LimitCount = result.LimitCount,
                    ValidityType = result.ValidityType,
                    TimeUnit = result.TimeUnit,
                    ValidityCount = result.ValidityCount,
                    ValidityStartTime = result.ValidityStartTime,
                    ValidityEndTime = result.ValidityEndTime,
                    TargetUrl = result.TargetUrl,
                    Synopsis = result.Synopsis,
                    BackGroundImage = result.BackGroundImage,
                    BackGroundType = result.BackGroundType,
                    BackGroundColor = result.BackGroundColor,

                    IsCanShared = result.IsCanShared,
                    IsDistribution = result.IsDistribution,

                    Sort = result.Sort
                };
            }
            return response;
        }

        /// <summary>
        /// 删除权益卡
        /// </summary>
        /// <param name="equityCardId">权益卡Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardsDeleteResponseDto> DeleteFunctionAdminAsync(Guid equityCardId)
        {
            // Stays default-constructed, without Result true, on every early return and on any
            // caught exception.
            var response = new EquityCardsDeleteResponseDto();
            try
            {
                // This reads through the cache, so the Code used for cache removal below comes
                // from the cached item. That matches the stored Code, because update never changes
                // it.
                var equityCardsData = await SelectFunctionAdminAsync(equityCardId).ConfigureAwait(false);

                // Deletion goes ahead only when the lookup found the card and no issue record
                // exists.
                if (equityCardsData == null || equityCardsData.Id == Guid.Empty)
                {
                    // SelectFunctionAdminAsync never returns null in the code shown. An unknown
                    // card and a swallowed lookup error both arrive here as Guid.Empty.
                    return response;
                }

                //如果已经发放权益卡，则不允许删除
                var iqEquityCardRecords = await _equityCardRecordsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Any evaluates the query synchronously. A single record pointing at this card is
                // enough to stop the delete.
                var count = iqEquityCardRecords.Any(x => x.EquityCardId == equityCardId);
                if (count == true)
                {
                    // Refusing because records exist gives the same default response as not
                    // finding the card, and nothing is logged.
                    return response;
                }

                // The repository delete runs before the cache removal, so both cache keys are
                // dropped only once the delete call has returned.
                await _equityCardsRepository.DeleteAsync(equityCardId).ConfigureAwait(false);

                //移除缓存
                await _equityCardsCache.RemoveAsync($"Equity_Cards_{equityCardsData.Id}").ConfigureAwait(false);
                // The Code-keyed entry is removed here alongside the id entry, matching what
                // UpdateFunctionAdminAsync does.
                await _equityCardsCache.RemoveAsync($"Equity_Cards_Code_{equityCardsData.Code}").ConfigureAwait(false);

                response = new EquityCardsDeleteResponseDto() { Result = true };

            }
            catch (Exception e)
            {
                // Cache, repository and query failures all end here. They are logged, and the
                // caller receives the default response.
                _logger.LogError(e, "删除权益卡出现异常");
            }

            return response;
        }

        /// <summary>
        /// 修改权益卡状态
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardsUpdateStatusResponseDto> UpdateEquityCardStatusFunctionAdminAsync(EquityCardsUpdateStatusRequestDto input)
        {
            var response = new EquityCardsUpdateStatusResponseDto();
            try
            {
                // This read also goes through the cache. The entity itself is loaded from the
                // repository below.
                var equityCardsData = await SelectFunctionAdminAsync(input.EquityCardsId).ConfigureAwait(false);

                // Same not-found test as in DeleteFunctionAdminAsync. A cached empty item for this
                // id also stops the update here.
                if (equityCardsData == null || equityCardsData.Id == Guid.Empty)
                {
                    return response;
                }

                //更新权益卡从表
                EquityCards equityCard = await _equityCardsRepository.FindAsync(input.EquityCardsId).ConfigureAwait(false);
                // The card can be in the cache yet gone from the repository, for example after a
                // delete elsewhere that did not clear the cache. In that case nothing is changed.
                if (equityCard == null)
                {
                    return response;
                }
                // Only Status changes. Every other field keeps its stored value.
                equityCard.SetStatus(input.Status);
                equityCard = await _equityCardsRepository.UpdateAsync(equityCard).ConfigureAwait(false);

                //移除缓存
                await _equityCardsCache.RemoveAsync($"Equity_Cards_{equityCard.Id}").ConfigureAwait(false);
                // Both keys are removed after UpdateAsync returns, so the next single read reloads
                // the new status.
                await _equityCardsCache.RemoveAsync($"Equity_Cards_Code_{equityCard.Code}").ConfigureAwait(false);

                response = new EquityCardsUpdateStatusResponseDto() { Result = true };

            }
            catch (Exception e)
            {
                // Any failure, including in UpdateAsync or cache removal, is logged and turned
                // into the default response rather than thrown.
                _logger.LogError(e, "修改权益卡状态出现异常");
            }

            return response;
        }
    }
}
