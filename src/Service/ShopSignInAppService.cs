/*
 * Records a user's daily shop sign-in and grants prizes from configured rules. ShopSignInAsync
 * records today's sign-in, measures the current streak and grants the prizes of every matching
 * rule. GetSignInfoAsync reports the streak, GetMonthSignInAsync lists a month's sign-ins, and
 * SupplementSignInAsync back-fills a missed day by spending a supplement card. All four work on
 * the current user's Id and compare days by the Date part of local DateTime.Now against each
 * record's CreateTime. Supplement cards are SignInPrize rows of type SupplementCard:
 * ShopSignInAsync creates them, GetSignInfoAsync counts the unused ones, and SupplementSignInAsync
 * marks one used. Every method catches and logs its exceptions and returns a default or empty
 * response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Linkedmall20220531;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RedLockNet;
using StackExchange.Redis;
using Volo.Abp;
using Volo.Abp.AutoMapper;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using QuaviNia.BaoFu.Common;
using QuaviNia.BaoFu.Payment;
using QuaviNia.XTime.Shop.Config;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using QuaviNia.XTime.Shop.Service.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Site.User.Manager;
using SignIn = QuaviNia.XTime.Shop.Shop.SignIn;
using SignInPrize = QuaviNia.XTime.Shop.Shop.SignInPrize;
using SignInRules = QuaviNia.XTime.Shop.Shop.SignInRules;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
///     店铺签到服务
/// </summary>
[Authorize]
public class ShopSignInAppService: ApplicationService,IShopSignInAppService
{
    private readonly ISitesRepository _sitesRepository;
    private readonly ISignInRepository _signInRepository;
    private readonly SignInManager _signInManager;
    private readonly ISignInRulesRepository _signInRulesRepository;
    private readonly ISignInPrizeRepository _signInPrizeRepository;
    private readonly SignInPrizeManager _signInPrizeManager;
    /// <summary>
    /// Supplies the per-user lock that stops two concurrent sign-ins from both passing the
    /// already-signed-today check.
    /// </summary>
    private readonly IDistributedLockFactory _distributedLockFactory;
    private readonly ILogger<ShopSignInAppService> _logger;
    private readonly UserPointsAccountsManager _userPointsAccountsManager;

    public ShopSignInAppService(
        ISitesRepository sitesRepository,
        ISignInRepository signInRepository,
        SignInManager signInManager,
        ISignInRulesRepository signInRulesRepository,
        ISignInPrizeRepository signInPrizeRepository,
        SignInPrizeManager signInPrizeManager,
        IDistributedLockFactory distributedLockFactory,
        ILogger<ShopSignInAppService> logger,
        UserPointsAccountsManager userPointsAccountsManager
        )
    {
        _sitesRepository = sitesRepository;
        _signInRepository = signInRepository;
        _signInManager = signInManager;
        _signInRulesRepository = signInRulesRepository;
        _signInPrizeRepository = signInPrizeRepository;
        _signInPrizeManager = signInPrizeManager;
        _distributedLockFactory = distributedLockFactory;
        _logger = logger;
        _userPointsAccountsManager = userPointsAccountsManager;
    }
    
    /// <summary>
    /// Returns the prizes granted by today's sign-in. An empty list can mean an unknown site, a
    /// lock that was not acquired, a user already signed today, no matching rule, or a caught
    /// exception. The list is mapped only from inserted prizes, so a sign-in that succeeds without
    /// prizes also returns an empty list.
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto>> ShopSignInAsync(QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInRequestDto input)
    {
        List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto> response = new List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto>();
        try
        {
            List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto> result = new List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto>();
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }
            // The lock key holds only the user Id, so each user's sign-ins are serialised across
            // all sites. The lock expires after 30 seconds, and a caller that cannot acquire it
            // gets the empty list instead of waiting.
            using var signLock = await _distributedLockFactory.CreateLockAsync($"ShopSignIn:{this.CurrentUser.Id}", TimeSpan.FromSeconds(30)).ConfigureAwait(false);
            if (!signLock.IsAcquired)
            {
                return response;
            }
            // A new unit of work keeps these writes apart from the attribute's outer one. Nothing
            // is saved unless CompleteAsync near the end is reached, so an exception before that
            // point leaves neither the sign-in nor its prizes saved.
            using var signUow = UnitOfWorkManager.Begin(requiresNew: true);
            // All of the user's sign-in records are loaded once, with no site filter. Both the
            // today check and the streak walk search this in-memory list.
            var shopSignInList = await _signInRepository.GetListAsync(x => x.UserId == this.CurrentUser.Id).ConfigureAwait(false);
            var checkSignIn = shopSignInList.Where(x => x.CreateTime.Date == DateTime.Now.Date).FirstOrDefault();
            if (checkSignIn != null)
            {
                return response;
            }
            //查询昨天，并倒序循环直到没有签到记录为止，如果昨天没有签到记录为1
            DateTime signDate = DateTime.Now.AddDays(-1);
            // The streak starts at 1 for today's sign-in, and each consecutive earlier day with a
            // record adds one. For example, records yesterday and the day before, but not three
            // days ago, give 3.
            int signCount = 1;
            while (true)
            {
                var shopSignInModel = shopSignInList.Where(x => x.CreateTime.Date == signDate.Date).FirstOrDefault();
                if (shopSignInModel != null)
                {
                    signCount++;
                    signDate=signDate.AddDays(-1);
                    continue;
                }
                break;
            }
            // Today's record is inserted before the rules are evaluated, but shopSignInList was
            // loaded earlier and does not contain it; the window count below depends on that.
            var shopSignIn = await _signInManager.CreateAsync(input.SiteCode, this.CurrentUser.Id!.Value, SignInType.NormalSign, DateTime.Now).ConfigureAwait(false);
            await _signInRepository.InsertAsync(shopSignIn).ConfigureAwait(false);
            var rules = new List<SignInRules>();
            var shopSignInRules = await _signInRulesRepository.GetListAsync().ConfigureAwait(false);
            if (shopSignInRules.Count > 0)
            {
                foreach (var rule in shopSignInRules)
                {
                    //是否循环
                    if (rule.IsLoop)
                    {
                        // Loop rules fire on every Days-th day of the streak: with Days 7, a
                        // streak of 7, 14 or 21 matches and 8 does not. A Days of 0 throws here,
                        // and the catch returns the empty list.
                        if (signCount % rule.Days == 0)
                        {
                            rules.Add(rule);
                        }
                        continue;
                    }
                    //查询当前签到天数前几天，是否有连续签到的记录
                    DateTime startTime= DateTime.Now.AddDays(-rule.Days);
                    // Counts records, not distinct days, dated after today minus Days and up to
                    // today. Today's new record is not in the list, so the +1 below adds it. With
                    // Days 7 the window is the previous six days, and six records there match the
                    // rule.
                    var signInList=shopSignInList.Where(x=>x.CreateTime.Date>startTime.Date && x.CreateTime.Date <= DateTime.Now.Date).Count();
                    if (signInList+1 == rule.Days)
                    {
                        rules.Add(rule);
                    }
                }
            }
            if (rules.Count > 0)
            {
                List<SignInPrize> insShopSignInPrizes = new List<SignInPrize>();
                foreach (var rule in rules)
                {
                    // The text is the JSON that ShopSignInRulesAdminAppService.SignInRulesAsync
                    // serialised from the admin input.
                    SignInPrizeConfig rulePrizes = JsonConvert.DeserializeObject<SignInPrizeConfig>(rule.SignInPrizeConfig);
                    if (rulePrizes.SignInPrizes.Count>0)
                    {
                        foreach (var prizes in rulePrizes.SignInPrizes)
                        {
                            // Only Points and SupplementCard prizes produce records; any other
                            // prize type in the config is skipped.
                            switch (prizes.Prize)
                            {
                                case SignInPrizeType.Points:
                                    //积分类型的奖品
                                    var shopSignInPrizePoints = await _signInPrizeManager.CreateAsync(shopSignIn.SiteCode,shopSignIn.Id, shopSignIn.UserId, rule.Id, prizes.Prize,prizes.Count).ConfigureAwait(false);
                                    insShopSignInPrizes.Add(shopSignInPrizePoints);
                                    break;
                                case SignInPrizeType.SupplementCard:
                                    //补签卡,循环对应的数量
                                    for (int i = 0; i < prizes.Count; i++)
                                    {
                                        // Each card becomes its own record with a count of 1, so
                                        // GetSignInfoAsync can count cards by rows and
                                        // SupplementSignInAsync can consume exactly one.
                                        var shopSignInPrizeCard = await _signInPrizeManager.CreateAsync(shopSignIn.SiteCode, shopSignIn.Id, shopSignIn.UserId, rule.Id, prizes.Prize,1,false).ConfigureAwait(false);
                                        insShopSignInPrizes.Add(shopSignInPrizeCard);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Runs even when the list is empty, for example when every matched rule's config
                // holds no prizes.
                await _signInPrizeRepository.InsertManyAsync(insShopSignInPrizes).ConfigureAwait(false);
                //返回信息
                if (insShopSignInPrizes.Count > 0)
                {
                    result=ObjectMapper.Map<List<SignInPrize>,List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.ShopSignInResponseDto>>(insShopSignInPrizes);
                }

            }
            // Commits the sign-in record and its prizes together; only after this is the mapped
            // result returned.
            await signUow.CompleteAsync().ConfigureAwait(false);
            response= result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "签到异常！");
        }
        return response;
    }
    
    /// <summary>
    /// Builds the sign-in panel: the unused supplement card count, the rule list, the current
    /// streak, and IsSign, which tells whether today is already signed. Unlike ShopSignInAsync, it
    /// takes no site code and checks no site.
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<GetSignInfoResponseDto> GetSignInfoAsync()
    {
        GetSignInfoResponseDto response = new GetSignInfoResponseDto();
        try
        {
            GetSignInfoResponseDto result = new GetSignInfoResponseDto();
            var prizes = await _signInPrizeRepository.GetListAsync(x => x.UserId == this.CurrentUser.Id && x.PrizeType == SignInPrizeType.SupplementCard && x.IsUsed == false).ConfigureAwait(false);
            result.SupplementCards =  prizes.Count ;
            var rules = await _signInRulesRepository.GetListAsync().ConfigureAwait(false);
            if (rules.Count > 0)
            {
                // When no rules exist, SignInRules keeps the new DTO's default value.
                result.SignInRules = ObjectMapper.Map<List<SignInRules>, List<QuaviNia.XTime.Shop.Shop.Dto.ShopSignIn.SignInRules>>(rules);
            }
            //计算连续签到天数，查询该用户所有签到记录							
            var shopSignInList = await _signInRepository.GetListAsync(x => x.UserId == this.CurrentUser.Id).ConfigureAwait(false);
            DateTime signDate = DateTime.Now.AddDays(-1);
            // Here the walk starts at 0 and today is added only if signed, so the streak still
            // shows while today is unsigned. Records yesterday and the day before give 2, and
            // signing today makes it 3, the same signCount ShopSignInAsync would use.
            int signCount = 0;
            while (true)
            {
                var shopSignIn = shopSignInList.Where(x => x.CreateTime.Date == signDate.Date ).FirstOrDefault();
                if (shopSignIn != null)
                {
                    signCount++;
                    signDate = signDate.AddDays(-1);
                    continue;
                }
                break;
            }
            var shopSignInNow = shopSignInList.Where(x => x.CreateTime.Date == DateTime.Now.Date).FirstOrDefault();
            if (shopSignInNow != null)
            {
                signCount++;
                result.IsSign = true;
            }
            result.ContinueCount = signCount;
            response = result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取签到信息异常！");
        }
        return response;
    }
    /// <summary>
    /// Lists one entry per signed day in the month that contains input.SignTime; an unknown site
    /// gets an empty list.
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<List<GetMonthSignInResponseDto>> GetMonthSignInAsync(GetMonthSignInRequestDto input)
    {
        List<GetMonthSignInResponseDto> response = new List<GetMonthSignInResponseDto>();
        try
        {
            List<GetMonthSignInResponseDto> result = new List<GetMonthSignInResponseDto>();
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }
            //设置一个月的开始和结束时间
            var startMonthDate=input.SignTime.AddDays(-(input.SignTime.Day-1)).Date;
            // AddMonths(1) moves to the same day next month, clamped to that month's length, and
            // subtracting that Day steps back to the last day of this month. For example, day 31
            // followed by a 30-day month becomes day 30, and 30 days earlier is the 31st.
            var endMonthDate= input.SignTime.AddMonths(1).AddDays(-(input.SignTime.AddMonths(1).Day)).Date;
            var shopSignList=await _signInRepository.GetListAsync(x=>x.UserId== this.CurrentUser.Id && x.CreateTime.Date>= startMonthDate&&x.CreateTime.Date<=endMonthDate).ConfigureAwait(false);
            if (shopSignList.Count>0)
            {
                // Sorting by time first makes DistinctBy keep each day's earliest record, so that
                // record's Type is reported when a day has several sign-ins.
                shopSignList=shopSignList.OrderBy(x=>x.CreateTime).DistinctBy(x=>x.CreateTime.Date).ToList();
                foreach (var item in shopSignList)
                {
                    GetMonthSignInResponseDto sign = new GetMonthSignInResponseDto()
                    {
                        SignTime= item.CreateTime.ToString("yyyy-MM-dd"),
                        Type=item.Type
                    };
                    result.Add(sign);
                }
            }
            response=result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取月签到记录异常！");
        }
        return response;
    }
    /// <summary>
    /// Back-fills a missed past day by spending one unused supplement card. Each rejection (unknown
    /// site, no card, today or a future date, a day already signed) returns the default response,
    /// with Result never set to true.
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<SupplementSignInResponseDto> SupplementSignInAsync(SupplementSignInRequestDto input)
    {
        SupplementSignInResponseDto response = new SupplementSignInResponseDto();
        try
        {
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }
            var prizes = await _signInPrizeRepository.GetListAsync(x => x.UserId == this.CurrentUser.Id && x.PrizeType == SignInPrizeType.SupplementCard && x.IsUsed == false).ConfigureAwait(false);
            if (prizes.Count==0)
            {
                return response;
            }
            // Today cannot be supplemented here; it is signed through ShopSignInAsync.
            if (input.SignTime.Date == DateTime.Now.Date)
            {
                return response;
            }
            if (input.SignTime.Date < DateTime.Now.Date)
            {
                // Loads the user's records for that exact date across all sites, so any existing
                // record blocks the supplement.
                var signIn=(await _signInRepository.GetListAsync(x=>x.CreateTime.Date==input.SignTime.Date&&x.UserId== this.CurrentUser.Id).ConfigureAwait(false)).FirstOrDefault();
                if (signIn!=null)
                {
                    return response;
                }
            }
            else
            {
                return response;
            }
            // The record is typed SupplementSign and receives input.SignTime where ShopSignInAsync
            // passes DateTime.Now.
            var shopSignIn = await _signInManager.CreateAsync(input.SiteCode, this.CurrentUser.Id!.Value, SignInType.SupplementSign,input.SignTime).ConfigureAwait(false);
            await _signInRepository.InsertAsync(shopSignIn).ConfigureAwait(false);
            // The card is marked used only after the record is inserted; both writes belong to the
            // method's unit of work.
            var supplementCard=prizes.FirstOrDefault();
            if (supplementCard != null)
            {
                await _signInPrizeManager.UpdateIsUsedAsync(supplementCard,true).ConfigureAwait(false);
                await _signInPrizeRepository.UpdateAsync(supplementCard).ConfigureAwait(false);
            }
            response = new SupplementSignInResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "补签异常！");
        }
        return response;
    }   



}
