/*
 * App-side service for equity card invitation codes. SelectAsync serves the signed-in user and
 * GetByUserIdAsync serves any given user. Both read through the same distributed cache entry per
 * user and fill a miss from GetAsync(Guid). GetAsync(Guid) returns an existing code from the
 * database or, if there is none, creates and inserts one only when the user's latest-ending equity
 * card record is still valid. CreateAsync returns an existing code or creates one without looking
 * at equity card records. Each method logs and rethrows failures.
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
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Caching;

namespace QuaviNia.XTime.Shop.Marketing;
/// <summary>
/// APP端权益卡业务邀请编码服务实现类 Service
/// </summary>
[Authorize]
public class EquityCardDistributionUserCodesAppService : ApplicationService, IEquityCardDistributionUserCodesAppService
{
    private readonly IEquityCardDistributionUserCodesRepository _equityCardDistributionUserCodesRepository;
    private readonly EquityCardDistributionUserCodesManager _equityCardDistributionUserCodesManager;
    /// <summary>
    /// Shares the "Equity_Card_Distribution_User_Codes_{userId}" key format and item type with the
    /// admin service, so entries filled by either service are seen by both.
    /// </summary>
    private readonly IDistributedCache<EquityCardDistributionUserCodesCacheItems> _equityCardsDistributionUserCodesCache;
    private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
    private readonly ILogger<EquityCardDistributionUserCodesAppService> _logger;

    /// <summary>
    /// 构造函数
    /// </summary>
    public EquityCardDistributionUserCodesAppService(IEquityCardDistributionUserCodesRepository equityCardDistributionUserCodesRepository,
        EquityCardDistributionUserCodesManager equityCardDistributionUserCodesManager,
        IDistributedCache<EquityCardDistributionUserCodesCacheItems> equityCardsDistributionUserCodesCache,
        IEquityCardRecordsRepository equityCardRecordsRepository,
        ILogger<EquityCardDistributionUserCodesAppService> logger)
    {
        _equityCardDistributionUserCodesRepository = equityCardDistributionUserCodesRepository;
        _equityCardDistributionUserCodesManager = equityCardDistributionUserCodesManager;
        _equityCardsDistributionUserCodesCache = equityCardsDistributionUserCodesCache;
        _equityCardRecordsRepository = equityCardRecordsRepository;
        _logger = logger;
    }




    /// <summary>
    /// 获取权益卡业务邀请码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionUserCodesDto> SelectAsync()
    {
        var response = new EquityCardDistributionUserCodesDto();

        try
        {
            // An anonymous caller gets the empty DTO here, while a signed-in user with no code
            // gets null in the else branch below, so callers see two different empty results.
            if (!CurrentUser.Id.HasValue)
            {
                return response;
            }
            //从缓存里获取这个 userId 的业务邀请码
            var cacheItem = await _equityCardsDistributionUserCodesCache.GetOrAddAsync(
               $"Equity_Card_Distribution_User_Codes_{CurrentUser.Id.Value}",// Cache key
               async () => await GetAsync(CurrentUser.Id.Value),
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
                response = null;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取当前用户权益卡业务邀请编码");
            throw;
        }

        return response;
    }


    /// <summary>
    /// 根据userId获取用户权益卡业务邀请码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionUserCodesDto> GetByUserIdAsync(Guid userId)
    {
        // Unlike SelectAsync, this needs no signed-in user: any userId is looked up, and a miss
        // yields null rather than the empty DTO.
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
                response = null;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "根据userId获取用户业务邀请编码");
            throw;
        }

        return response;
    }


    /// <summary>
    /// 添加用户权益卡邀请码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionUserCodesDto> CreateAsync(Guid userId)
    {
        var response = new EquityCardDistributionUserCodesDto();

        try
        {
            //检查当前会员是否已有邀请码
            var equityCardDistributionUserCodes = (await _equityCardDistributionUserCodesRepository.GetListAsync(x => x.UserId == userId)).FirstOrDefault();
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
    /// 从数据库里获取单个用户权益卡业务邀请编码
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<EquityCardDistributionUserCodesCacheItems> GetAsync([Required] Guid userId)
    {
        // Stays null when the user has no code and has either no equity card record or a latest
        // record that has already ended.
        EquityCardDistributionUserCodesCacheItems cacheItem = null;

        try
        {
            var equityCardDistributionUserCodes = (await _equityCardDistributionUserCodesRepository.GetListAsync(x => x.UserId == userId)).FirstOrDefault();
            if (equityCardDistributionUserCodes == null)
            {
                // Orders by ValidityEndTime descending so only the latest-ending record decides:
                // with records ending at T1 and a later T2, the T2 record is the one checked.
                var equityCard = (await _equityCardRecordsRepository.GetQueryableAsync()).Where(x => x.UserId == userId).OrderByDescending(x => x.ValidityEndTime).FirstOrDefault();
                if (equityCard == null)
                {
                    return cacheItem;
                }

                // The comparison is inclusive against local DateTime.Now, so a record ending
                // exactly now still qualifies.
                if (equityCard.ValidityEndTime >= DateTime.Now)
                {
                    // The created code is mapped into cacheItem and returned.
                    var createdCodes = await _equityCardDistributionUserCodesManager.CreateAsync(userId, Status.Default);
                    createdCodes = await _equityCardDistributionUserCodesRepository.InsertAsync(createdCodes);
                    cacheItem = ObjectMapper.Map<EquityCardDistributionUserCodes, EquityCardDistributionUserCodesCacheItems>(createdCodes);
                }
                return cacheItem;
            }

            // An existing code is mapped directly without checking equity card records, so a user
            // whose card has ended still gets their earlier code.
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
