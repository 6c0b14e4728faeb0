/*
 * Manages the sign-in rules that ShopSignInAppService evaluates on each sign-in.
 * GetSignInRulesAsync lists them ordered by Sort, and SignInRulesAsync replaces the whole stored
 * set with the submitted one. Rules are loaded and deleted without any site filter, so the site
 * code only gates the listing and is passed to the manager when rules are created. Both methods
 * log exceptions and return a default or empty response instead of throwing.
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
///     签到规则后台服务
/// </summary>
[Authorize]
public class ShopSignInRulesAdminAppService: ApplicationService,IShopSignInRulesAdminAppService
{
    private readonly ISitesRepository _sitesRepository;
    private readonly ISignInRulesRepository _signInRulesRepository;
    private readonly SignInRulesManager _signInRulesManager;    
    private readonly ILogger<ShopSignInRulesAdminAppService> _logger;

    public ShopSignInRulesAdminAppService(
        ISitesRepository sitesRepository,
        ISignInRulesRepository signInRulesRepository,
        SignInRulesManager signInRulesManager,
        ILogger<ShopSignInRulesAdminAppService> logger
        )
    {
        _sitesRepository = sitesRepository;
        _signInRulesRepository = signInRulesRepository;
        _signInRulesManager = signInRulesManager;
        _logger = logger;
    }

    
    /// <summary>
    /// Returns an empty list when the site code matches no site; otherwise every rule is mapped to
    /// its response DTO.
    /// </summary>
    [UnitOfWork]
    public async Task<List<GetSignInRulesResponseDto>> GetSignInRulesAsync([Required]string SiteCode)
    {
        var response = new List<GetSignInRulesResponseDto>();
        try
        {
            var site = await _sitesRepository.FindAsync(x => x.Code == SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }
            var query = await _signInRulesRepository.GetQueryableAsync().ConfigureAwait(false);
            var count = query.Count();
            // ToList runs the query before Select, so the object mapping happens in memory, not
            // inside the database query.
            var result = query.OrderBy(x => x.Sort).ToList().Select(x =>
            {
                var userFullReleaseMod = ObjectMapper.Map<SignInRules, GetSignInRulesResponseDto>(
                    x);
                return userFullReleaseMod;
            }).ToList();
            response = result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取签到规则列表异常！");
        
        }
        return response;
    }
    /// <summary>
    /// Replaces the rule set in one unit of work: all existing rules are deleted, then one rule is
    /// created per input item. A null or empty input list returns before anything is deleted, so
    /// this method cannot clear the stored rules.
    /// </summary>
    [UnitOfWork]
    public async Task<SignInRulesResponseDto> SignInRulesAsync(SignInRulesRequestDto input)
    {
        SignInRulesResponseDto response = new SignInRulesResponseDto();
        try
        {
            if (input.SignInRules == null || input.SignInRules.Count == 0)
            {
                return response;
            }
            //先删除老的数据
            var oldRules=await _signInRulesRepository.GetListAsync().ConfigureAwait(false);
            if (oldRules.Count > 0)
            {
                await _signInRulesRepository.DeleteManyAsync(oldRules).ConfigureAwait(false);
            }
            //插入新的数据
            var shopSignInRules = new List<SignInRules>();
            foreach(var item in input.SignInRules)
            {
                // SignInPrizeConfig is stored as JSON text, which ShopSignInAsync deserialises
                // back into SignInPrizeConfig. There, Days and IsLoop decide on which streak day a
                // rule matches.
                var shopSignInRulesModel = await _signInRulesManager
                    .CreateAsync(input.SiteCode, item.Name, item.Synopsis, item.Days, JsonConvert.SerializeObject(item.SignInPrizeConfig), item.Sort, item.IsLoop).ConfigureAwait(false);
                shopSignInRules.Add(shopSignInRulesModel);
            }
            await _signInRulesRepository.InsertManyAsync(shopSignInRules).ConfigureAwait(false);
            response = new SignInRulesResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "保存签到规则异常！");
            // The rollback discards the deletions when creating or inserting the new rules fails,
            // so the old rules survive. The caller still gets the response with Result not set to
            // true.
            if (CurrentUnitOfWork != null)
            {
                await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
            }
        }
        return response;
    }


}
