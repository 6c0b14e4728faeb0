/*
 * Gives each user one distribution code record and serves it through a distributed cache.
 * CreateFunctionAsync inserts a new enabled code for a user and rejects a second one. SelectAsync
 * reads the caller's entry from the cache. On a miss it calls GetAsync, which returns the stored
 * record or creates and inserts an enabled one, so reading can also write. Cached entries expire
 * one year after they are added, and this class never removes them, so later changes to a record
 * are not seen through SelectAsync until the entry expires.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Distribution.Manager;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing.CacheItems;

namespace QuaviNia.XTime.Shop.Distribution
{
    [Authorize]
    public class DistributionUserCodesAppService : ApplicationService, IDistributionUserCodesAppService
    {
        private readonly IDistributionUserCodesRepository _distributionUserCodesRepository;
        private readonly DistributionUserCodesManager _distributionUserCodesManager;

        private readonly IDistributedCache<DistributionUserCodesCacheItems> _distributionUserCodesCache;
        public DistributionUserCodesAppService(IDistributionUserCodesRepository DistributionUserCodesRepository, DistributionUserCodesManager DistributionUserCodesManager, IDistributedCache<DistributionUserCodesCacheItems> distributedCache)
        {
            _distributionUserCodesRepository = DistributionUserCodesRepository;
            _distributionUserCodesManager = DistributionUserCodesManager;
            _distributionUserCodesCache = distributedCache;
        }

        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task CreateFunctionAsync(Guid userId)
        {
            // Only the first record for the user is checked. Any existing record throws
            // DataAlreadyExistsErrorException and nothing is inserted.
            var DistributionUserCode = (await _distributionUserCodesRepository.GetListAsync(x => x.UserId == userId).ConfigureAwait(false)).FirstOrDefault();
            if (DistributionUserCode != null)
            {
                throw new DataAlreadyExistsErrorException("DistributionUserCode");
            }

            // New codes always start as Status.Enabled.
            var distributionUserCodeModel = await _distributionUserCodesManager.CreateAsync(userId, Status.Enabled).ConfigureAwait(false);

            await _distributionUserCodesRepository.InsertAsync(distributionUserCodeModel).ConfigureAwait(false);
        }

        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionUserCodesDto> SelectAsync()
        {
            DistributionUserCodesDto response = new DistributionUserCodesDto();

            // The key embeds the caller's id, for example "Distribution_User_Codes_" followed by
            // the Guid. The factory runs only on a cache miss, and the one-year absolute expiry is
            // computed when the entry is added.
            var cacheItem = await _distributionUserCodesCache.GetOrAddAsync(
                    $"Distribution_User_Codes_{CurrentUser.Id!.Value}",
                    async () => await GetAsync(CurrentUser.Id!.Value).ConfigureAwait(false),
                    () => new DistributedCacheEntryOptions
                    {
                        AbsoluteExpiration = DateTimeOffset.Now.AddYears(1)
                    }).ConfigureAwait(false);

            // When the cache returns null, the caller receives the empty DTO created above instead
            // of an exception.
            if (cacheItem != null)
            {
                response = ObjectMapper.Map<DistributionUserCodesCacheItems, DistributionUserCodesDto>(cacheItem);
            }

            return response;
        }

        [RemoteService(false)]
        [UnitOfWork]
        public async Task<DistributionUserCodesCacheItems> GetAsync([Required] Guid userId)
        {
            // Uses the first record for the user if several exist.
            var distributionUserCodes = (await _distributionUserCodesRepository.GetListAsync(x => x.UserId == userId).ConfigureAwait(false)).FirstOrDefault();
            DistributionUserCodesCacheItems? cacheItem;
            if (distributionUserCodes != null)
            {
                cacheItem = ObjectMapper.Map<DistributionUserCodes, DistributionUserCodesCacheItems>(distributionUserCodes);
            }
            else
            {
                // No record exists, so one is created as enabled and inserted. Every caller of
                // GetAsync can therefore add a row, not just SelectAsync.
                var userCode = await _distributionUserCodesManager.CreateAsync(userId, Status.Enabled).ConfigureAwait(false);

                await _distributionUserCodesRepository.InsertAsync(userCode).ConfigureAwait(false);

                cacheItem = ObjectMapper.Map<DistributionUserCodes, DistributionUserCodesCacheItems>(userCode);
            }

            // The returned item is built from the same entity that was found or inserted, so it
            // matches the stored record at that moment.
            return cacheItem;
        }
    }
}
