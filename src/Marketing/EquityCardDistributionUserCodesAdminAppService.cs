/*
 * Admin-side service for per-user equity card invitation codes. CreateAsync returns a user's
 * existing code, or has the manager build a new one and inserts it. SelectAsync reads through a
 * distributed cache keyed by user id and fills a miss from GetAsync(Guid). GetAsync(Guid) loads
 * the code from the database and, when none exists, creates one only if the user's latest-ending
 * equity card record has not yet ended. GetAsync(string) finds a code by its value straight from
 * the database, without the cache. Every method logs and rethrows failures.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Marketing.CacheItems.Admin;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Caching;

namespace QuaviNia.XTime.Shop.Marketing;
[Authorize]
public class EquityCardDistributionUserCodesAdminAppService : ApplicationService, IEquityCardDistributionUserCodesAdminAppService
{
    private readonly ILogger<EquityCardDistributionUserCodesAdminAppService> _logger;
    private readonly IEquityCardDistributionUserCodesRepository _equityCardDistributionUserCodesRepository;
    private readonly EquityCardDistributionUserCodesManager _equityCardDistributionUserCodesManager;
    /// <summary>
    /// Holds entries under "Equity_Card_Distribution_User_Codes_{userId}". The app-side service
    /// uses the same key format and item type, so both services read and fill the same entries.
    /// </summary>
    private readonly IDistributedCache<EquityCardDistributionUserCodesCacheItems> _equityCardsDistributionUserCodesCache;
    private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;

    /// <summary>
    /// 构造函数
    /// </summary>
    public EquityCardDistributionUserCodesAdminAppService(
        ILogger<EquityCardDistributionUserCodesAdminAppService> logger,
        IEquityCardDistributionUserCodesRepository equityCardDistributionUserCodesRepository,
        EquityCardDistributionUserCodesManager equityCardDistributionUserCodesManager,
        IDistributedCache<EquityCardDistributionUserCodesCacheItems> equityCardsDistributionUserCodesCache,
        IEquityCardRecordsRepository equityCardRecordsRepository)
    {
        _logger = logger;
        _equityCardDistributionUserCodesRepository = equityCardDistributionUserCodesRepository;
        _equityCardDistributionUserCodesManager = equityCardDistributionUserCodesManager;
        _equityCardsDistributionUserCodesCache = equityCardsDistributionUserCodesCache;
        _equityCardRecordsRepository = equityCardRecordsRepository;
    }

    /// <summary>
    /// 添加用户权益卡业务邀请编码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionUserCodesDto> CreateAsync(Guid userId)
    {
        var response = new EquityCardDistributionUserCodesDto();

        try
        {
            //检查当前会员是否已有邀请码
            var equityCardDistributionUserCodes = (await _equityCardDistributionUserCodesRepository.GetQueryableAsync()).FirstOrDefault(x => x.UserId == userId);
            if (equityCardDistributionUserCodes != null)
            {
                response = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesDto>(equityCardDistributionUserCodes);
                return response;
            }

            //创建新的业务邀请码
            equityCardDistributionUserCodes = await _equityCardDistributionUserCodesManager.CreateAsync(userId, Status.Default);
            equityCardDistributionUserCodes = await _equityCardDistributionUserCodesRepository.InsertAsync(equityCardDistributionUserCodes);

            response = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesDto>(equityCardDistributionUserCodes);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "添加用户权益卡业务邀请编码");
            throw;
        }

        return response;
    }


    /// <summary>
    /// 获取用户权益卡业务邀请码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionUserCodesDto> SelectAsync(Guid userId)
    {
        var response = new EquityCardDistributionUserCodesDto();

        try
        {
            //从缓存里获取这个 userId 的业务邀请码
            var cacheItem = await _equityCardsDistributionUserCodesCache.GetOrAddAsync(
               $"Equity_Card_Distribution_User_Codes_{userId}",// Cache key
               async () => await GetAsync(userId),
               () => new DistributedCacheEntryOptions
               {
                   AbsoluteExpiration = DateTimeOffset.Now.AddYears(1)
               }
           );
            if (cacheItem != null)
            {
                response = ObjectMapper.Map<EquityCardDistributionUserCodesCacheItems, EquityCardDistributionUserCodesDto>(cacheItem);
            }
            else
            {
                // A miss yields null here, not the empty DTO that the other methods return, so
                // callers must check for null.
                response = null;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取用户权益卡业务邀请编码");
            throw;
        }

        return response;
    }

    /// <summary>
    /// 从数据库里获取单个用户权益卡业务邀请编码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<EquityCardDistributionUserCodesCacheItems> GetAsync([Required] Guid userId)
    {
        // Stays null when the user has no code and no equity card record, or when their latest
        // record has already ended.
        EquityCardDistributionUserCodesCacheItems cacheItem = null;

        try
        {
            // An existing code wins and is mapped at the end without consulting the equity card
            // records.
            var equityCardDistributionUserCodes = (await _equityCardDistributionUserCodesRepository.GetListAsync(x => x.UserId == userId)).FirstOrDefault();
            if (equityCardDistributionUserCodes == null)
            {
                // Takes the record with the latest ValidityEndTime: with records ending at T1 and
                // a later T2, the one ending at T2 decides.
                var equityCardRecord = (await _equityCardRecordsRepository.GetQueryableAsync()).Where(x => x.UserId == userId).OrderByDescending(x => x.ValidityEndTime).FirstOrDefault();
                if (equityCardRecord == null)
                {
                    return cacheItem;
                }

                // The comparison uses local DateTime.Now and is inclusive, so a record ending
                // exactly now still qualifies; an ended record leaves cacheItem null.
                if (equityCardRecord.ValidityEndTime >= DateTime.Now)
                {
                    // The new code is stored and mapped into cacheItem, so this call returns it.
                    var createdCodes = await _equityCardDistributionUserCodesManager.CreateAsync(userId, Status.Default);
                    createdCodes = await _equityCardDistributionUserCodesRepository.InsertAsync(createdCodes);
                    cacheItem = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesCacheItems>(createdCodes);
                }
                return cacheItem;
            }

            cacheItem = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesCacheItems>(equityCardDistributionUserCodes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "从数据库里获取单个用户权益卡业务邀请编码");
            throw;
        }
        return cacheItem;
    }

    /// <summary>
    /// 从数据库里获取单个权益卡业务邀请编码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<EquityCardDistributionUserCodesCacheItems> GetAsync([Required] string inviteCode)
    {
        EquityCardDistributionUserCodesCacheItems cacheItem = null;

        try
        {
            // Matches Code exactly, with no trimming; GetListAsync loads every matching row and
            // the first is used.
            var equityCardDistributionUserCodes = (await _equityCardDistributionUserCodesRepository.GetListAsync(x => x.Code == inviteCode)).FirstOrDefault();
            if (equityCardDistributionUserCodes == null)
            {
                return cacheItem;
            }

            cacheItem = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesCacheItems>(equityCardDistributionUserCodes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "从数据库里获取单个用户权益卡业务邀请编码");
            throw;
        }
        return cacheItem;
    }
}
