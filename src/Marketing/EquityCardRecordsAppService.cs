/*
 * Application service for equity card purchase records. It reads, creates and edits records,
 * prices a card from applicant details, and creates the card order and a pay-side behavior record.
 * It also logs payment callbacks and activates a record once its order is finished. Single records
 * are read through GetAsync and cached by SelectFunctionAsync under Equity_Cards_Record_{id};
 * UpdateEquityCardRecordsFunctionAsync and RegisterYjyFunctionAsync evict that key after writing.
 * CreateOrderFunctionAsync prices and validates, takes a per-user distributed lock, builds and
 * saves the order with its log and goods line, then hands off to OrderPayFunctionAsync. It cancels
 * the order when the returned response carries no AppId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using RedLockNet;
using StackExchange.Redis;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Data;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Common.Helper.IdHelp;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 客户权益卡购买记录应用服务: 接收外部请求并将请求转换为领域对象，最终调用领域对象完成处理请求
    /// </summary>
    [Authorize]
    public partial class EquityCardRecordsAppService : ApplicationService, IEquityCardRecordsAppService
    {
        // 属性定义

private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;

private readonly EquityCardRecordsManager _equityCardRecordsManager;

private readonly ILogger<EquityCardRecordsAppService> _logger;

private readonly IApplicationsRepository _applicationsRepository;

        /// <summary>
        /// Creates the per-user lock that CreateOrderFunctionAsync takes, keyed
        /// User_Lock_Key_{userId}, so one user's order creations do not overlap within the lock's
        /// 10-second expiry.
        /// </summary>
        private readonly IDistributedLockFactory _distributedLockFactory;

        private readonly OrderManager _orderManager;
private readonly IOrdersRepository _ordersRepository;
private readonly IEquityCardsRepository _equityCardsRepository;
private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly OrderGoodsManager _orderGoodsManager;

        private readonly ISitesRepository _sitesRepository;
private readonly IUserLoginsRepository _userLoginRepository;
private readonly IUserLoginProvidersRepository _userLoginsProviderKeysRepository;
private readonly IUsersRepository _usersRepository;
private readonly IGoodsRepository _goodsRepository;
private readonly IHttpContextAccessor _httpContextAccessor;
private readonly OrderPaymentManager _orderPaymentManager;
private readonly IOrderPaymentsRepository _orderPaymentsRepository;
        private readonly ICurrentTenant _currentTenant;
        private readonly IDataFilter _dataFilter;
        private readonly IAppLoginProvider _appLoginProvider;
        private readonly IIdentityUserRepository _identityUserRepository;

/// <summary>
/// Used by RegisterYjyFunctionAsync to add a UserId/OrderNo/RecordId entry to the ECCCKey stream
/// after a distribution card is activated.
/// </summary>
private readonly IRedisDistributedExtension _distributedCacheExtension;
        private readonly EquityCardDistributionUserCodesAppService _equityCardDistributionUserCodesAppService;

        private readonly IEquityCardUserStatisticsInfoRepository _cardUserStatisticsInfoRepository;

        private readonly EquityCardUserStatisticsInfoManager _equityCardUserStatisticsInfoManager;

        private readonly IEquityCardDistributionUserLevelsRepository _equityCardDistributionUserLevelsRepository;

        private readonly IEquityCardDistributionLevelsRepository _equityCardDistributionLevelsRepository;

        private readonly EquityCardDistributionUserLevelsManager _equityCardDistributionUserLevelsManager;

        private readonly IOrderUserPayBehaviorRecordRepository _behaviorRecordRepository;

        private readonly OrderUserPayBehaviorRecordManager _behaviorRecordManager;

        private readonly IEquityCardExchangeRepository _exchangeRepository;
        private readonly TotalOrderManager _totalOrderManager;
        /// <summary>
        /// Record DTO cache keyed Equity_Cards_Record_{id} with a one-year absolute expiry. Every
        /// method that changes a record removes this key afterwards, otherwise SelectFunctionAsync
        /// would keep serving the old values for up to a year.
        /// </summary>
        private readonly IDistributedCache<EquityCardRecordsDto> _equityCardRecordsCache;
private readonly IApplicationClientsRepository _applicationClientsRepository;
        private readonly IUserExtendsRepository _userExtendsRepository;

        public EquityCardRecordsAppService(IEquityCardRecordsRepository equityCardRecordsRepository, EquityCardRecordsManager equityCardRecordsManager, ILogger<EquityCardRecordsAppService> logger, IApplicationsRepository applicationsRepository, IDistributedLockFactory distributedLockFactory, OrderManager orderManager, IOrdersRepository ordersRepository, IEquityCardsRepository equityCardsRepository, IOrderGoodsRepository orderGoodsRepository, OrderGoodsManager orderGoodsManager, ISitesRepository sitesRepository, IUserLoginsRepository userLoginRepository, IUserLoginProvidersRepository userLoginsProviderKeysRepository, IUsersRepository usersRepository, IGoodsRepository goodsRepository, IHttpContextAccessor httpContextAccessor, OrderPaymentManager orderPaymentManager, IOrderPaymentsRepository orderPaymentsRepository, ICurrentTenant currentTenant, IDataFilter dataFilter, IAppLoginProvider appLoginProvider, IIdentityUserRepository identityUserRepository, IRedisDistributedExtension distributedCacheExtension, EquityCardDistributionUserCodesAppService equityCardDistributionUserCodesAppService, IEquityCardUserStatisticsInfoRepository cardUserStatisticsInfoRepository, EquityCardUserStatisticsInfoManager equityCardUserStatisticsInfoManager, IEquityCardDistributionUserLevelsRepository equityCardDistributionUserLevelsRepository, IEquityCardDistributionLevelsRepository equityCardDistributionLevelsRepository, EquityCardDistributionUserLevelsManager equityCardDistributionUserLevelsManager, IOrderUserPayBehaviorRecordRepository behaviorRecordRepository, OrderUserPayBehaviorRecordManager behaviorRecordManager, IEquityCardExchangeRepository equityCardExchangeRepository, TotalOrderManager totalOrderManager, IDistributedCache<EquityCardRecordsDto> distributedCache, IApplicationClientsRepository applicationClientsRepository, IUserExtendsRepository userExtendsRepository)
        {
            _equityCardRecordsRepository = equityCardRecordsRepository;
_equityCardRecordsManager = equityCardRecordsManager;
_logger = logger;
_applicationsRepository = applicationsRepository;
_distributedLockFactory = distributedLockFactory;
_orderManager = orderManager;
_ordersRepository = ordersRepository;
_equityCardsRepository = equityCardsRepository;
_orderGoodsRepository = orderGoodsRepository;
            _orderGoodsManager = orderGoodsManager;
            _sitesRepository = sitesRepository;
            _userLoginRepository = userLoginRepository;
            _userLoginsProviderKeysRepository = userLoginsProviderKeysRepository;
            _usersRepository = usersRepository;
            _goodsRepository = goodsRepository;
            _httpContextAccessor = httpContextAccessor;
            _orderPaymentManager = orderPaymentManager;
            _orderPaymentsRepository = orderPaymentsRepository;
            _currentTenant = currentTenant;
            _dataFilter = dataFilter;
            _appLoginProvider = appLoginProvider;
            _identityUserRepository = identityUserRepository;
            _distributedCacheExtension = distributedCacheExtension;
            _equityCardDistributionUserCodesAppService = equityCardDistributionUserCodesAppService;
            _cardUserStatisticsInfoRepository = cardUserStatisticsInfoRepository;
            _equityCardUserStatisticsInfoManager = equityCardUserStatisticsInfoManager;
            _equityCardDistributionUserLevelsRepository = equityCardDistributionUserLevelsRepository;
            _equityCardDistributionLevelsRepository = equityCardDistributionLevelsRepository;
            _equityCardDistributionUserLevelsManager = equityCardDistributionUserLevelsManager;
            _behaviorRecordRepository = behaviorRecordRepository;
            _behaviorRecordManager = behaviorRecordManager;
            _exchangeRepository = equityCardExchangeRepository;
            _totalOrderManager = totalOrderManager;
            _equityCardRecordsCache = distributedCache;
            _applicationClientsRepository = applicationClientsRepository;
            _userExtendsRepository = userExtendsRepository;
        }

        /// <summary>
        /// 获取当前用户最新的权益卡购买记录
        /// </summary>
        /// <param name="input">请求信息</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsDto> GetLatestRecordFunctionAsync(EquityCardRecordsLatestRequestDto input)
        {
            // An empty DTO is returned, not null, whenever no matching record exists.
            var response = new EquityCardRecordsDto();
            var queryable = await _equityCardRecordsRepository.GetQueryableAsync();

            // Restricts to the requested site and the signed-in user, newest ValidityEndTime
            // first, so FirstOrDefault below yields the record that runs longest. WhereIf adds the
            // card filter only when EquityCardId is supplied.
            var query = (from equityCardRecords in queryable where equityCardRecords.SiteCode == input.SiteCode select new { Records = equityCardRecords })
                .Where(x => x.Records.UserId == CurrentUser.Id)
                .OrderByDescending(s => s.Records.ValidityEndTime)
                .WhereIf(input.EquityCardId != null, x => x.Records.EquityCardId == input.EquityCardId);

            // When no card id is given but a card Code is, the code is resolved to a card id and
            // used as the filter. An unknown code adds no filter, so the latest record of any card
            // is returned.
            if (!input.EquityCardId.HasValue && !input.Code.IsNullOrEmpty())
            {
                var equityCardId = (await _equityCardsRepository.FindAsync(x => x.Code == input.Code))?.Id;
                if (equityCardId.HasValue)
                {
                    query = query.Where(x => x.Records.EquityCardId == equityCardId);
                }
            }

            // Any() and FirstOrDefault() each run a separate query against the same filtered,
            // ordered set.
            if (!query.Any()) return response;

            var latest = query.FirstOrDefault();
            if (latest == null) return response;

            var record = latest.Records;
            if (record == null) return response;

            // Config is stored as JSON text. An empty or null string becomes a fresh
            // EquityCardConfigDto instead of being deserialized.
            response = new EquityCardRecordsDto
            {
                Id = record.Id,
                UserId = record.UserId,
                UserName = record.UserName,
                EquityCardId = record.EquityCardId,
                EquityCardName = record.EquityCardName,
                ValidityStartTime = record.ValidityStartTime,
                ValidityEndTime = record.ValidityEndTime,
                Config = string.IsNullOrEmpty(record.Config) ? new EquityCardConfigDto() : JsonHelper.Deserialize<EquityCardConfigDto>(record.Config),
                Remark = record.Remark,
                CreateDate = record.CreateDate
            };
            return response;
        }


        /// <summary>
        /// 获取购买权益卡购买记录详情
        /// </summary>
        /// <param name="id">权益卡购买Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsDto> GetEquityCardRecordFunctionAsync(Guid id)
        {
            // Delegates to SelectFunctionAsync, so the result may come from the cache. That method
            // already swallows its own errors, so the catch here only sees exceptions thrown
            // outside it.
            var response = new EquityCardRecordsDto();
            try
            {
                response = await SelectFunctionAsync(id);

                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取购买权益卡购买记录详情出现异常");
                throw;
            }
        }


        /// <summary>
        /// 获取单个权益卡购买记录
        /// </summary>
        /// <param name="id">权益卡购买记录Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<EquityCardRecordsDto> SelectFunctionAsync([Required] Guid id)
        {
            var response = new EquityCardRecordsDto();
            try
            {
                // Returns the cached DTO if present. Otherwise it loads through GetAsync and
                // stores the result for one year. Any error, including one from the cache, is
                // logged and the empty DTO created above is returned instead of throwing.
                response = await _equityCardRecordsCache.GetOrAddAsync($"Equity_Cards_Record_{id}", async () => await GetAsync(id), () => new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddYears(1)
                });
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取单个权益卡出现异常");
            }

            return response;
        }

        /// <summary>
        /// 根据Id获取权益卡购买记录
        /// </summary>
        /// <param name="id">权益卡购买记录Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<EquityCardRecordsDto> GetAsync([Required] Guid id)
        {
            // Uncached database read by Id; SelectFunctionAsync wraps this for cached reads.
            var queryable = await _equityCardRecordsRepository.GetQueryableAsync();

            var query = from equityCardRecords in queryable
                        where equityCardRecords.Id == id
                        select equityCardRecords;
            //查询并类型转换
            var data = ObjectMapper.Map<EquityCardRecords, EquityCardRecordsDto>(query.FirstOrDefault());
            //响应
            return data;
        }

        /// <summary>
        /// 添加权益卡购买记录
        /// </summary>
        /// <param name="input">请求信息</param>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsCreateUpdateResponseDto> CreateEquityCardRecordsFunctionAsync(EquityCardRecordsCreateDto input)
        {
            var response = new EquityCardRecordsCreateUpdateResponseDto();
            try
            {
                // UnionId stays empty when the user has no extension row; the record is still
                // created with that empty value.
                var unionId = string.Empty;
                // A record is only created when the identity user exists. For an unknown UserId
                // the response is returned exactly as constructed above, with no insert and no
                // error.
                var userData = await _identityUserRepository.FindAsync(input.UserId);
                if (userData != null)
                {
                    var userExtends = await _userExtendsRepository.FindAsync(x => x.UserId == userData.Id);
                    if (userExtends != null)
                    {
                        unionId = userExtends.UnionId;
                    }
                    // The manager builds the entity from the input, including the OrderNo that
                    // RegisterYjyFunctionAsync later uses to find the paid order; the repository
                    // insert below persists it.
                    var equityCardRecords = await _equityCardRecordsManager.CreateAsync(input.SiteCode, input.UserId, input.UserName, input.EquityCardId, input.ValidityStartTime, input.ValidityEndTime, input.Config, input.Remark, input.OrderNo, unionId);

                    await _equityCardRecordsRepository.InsertAsync(equityCardRecords);

                    response = new EquityCardRecordsCreateUpdateResponseDto
                    {
                        Result = true,
                        RecordId = equityCardRecords.Id
                    };
                }

                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "添加权益卡购买记录接口异常");
                throw;
            }
        }

        /// <summary>
        /// 编辑权益卡信息请求
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsCreateUpdateResponseDto> UpdateEquityCardRecordsFunctionAsync(EquityCardRecordsUpdateDto input)
        {
            var response = new EquityCardRecordsCreateUpdateResponseDto();
            try
            {
                // The response is returned unchanged, with nothing written, when the record is
                // missing, the UpdateType is not a defined enum value, or the record's card no
                // longer exists.
                var record = await _equityCardRecordsRepository.FindAsync(input.RecordId);

                if (record == null) return response;
                // Enum.IsDefined guards against integer values cast into
                // EquityCardRecordsUpdateType that match none of its members.
                var updateType = System.Enum.IsDefined(typeof(EquityCardRecordsUpdateType), input.UpdateType);
                if (!updateType) return response;
                var equityCardData = await _equityCardsRepository.FindAsync(record.EquityCardId);
                if (equityCardData == null) return response;
                // For the card whose Code is Victor2 the stored Config is left as it was. The
                // record is still saved and its cache entry evicted.
                if (equityCardData.Code != "Victor2")
                {
                    record.SetConfig(JsonHelper.SerializeObject(input.Config));
                }

                // The Payment update type adds only a log line here; every defined type takes the
                // same update path.
                if (input.UpdateType == EquityCardRecordsUpdateType.Payment)
                {
                    _logger.LogInformation("权益卡购买记录更新表单");
                }

                await _equityCardRecordsRepository.UpdateAsync(record);
                // Evicting after the save makes the next SelectFunctionAsync reload the edited
                // record instead of the cached copy.
                await _equityCardRecordsCache.RemoveAsync($"Equity_Cards_Record_{input.RecordId}");
                response = new EquityCardRecordsCreateUpdateResponseDto
                {
                    RecordId = input.RecordId,
                    Result = true
                };

                return response;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers receive the unchanged response
                // rather than an exception.
                _logger.LogError(ex, "修改权益卡购买记录出现异常");
                return response;
            }
        }

        /// <summary>
        /// 计算权益卡价格
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardPriceCalculateResponseDto> EquityCardPriceCalculateFunctionAsync(EquityCardPriceCalculateDto input)
        {
            var response = new EquityCardPriceCalculateResponseDto();
            try
            {
                // An unknown card id returns the response with its default CalculatePrice and does
                // not validate the config.
                var card = await _equityCardsRepository.FindAsync(input.EquityCardId);
                if (card == null) return response;

                // Applicant details arrive as a JSON string inside Config.AdditionalInformation
                // and are deserialized into the pricing DTO.
                var config = JsonHelper.Deserialize<EquityCardPriceCalculateConfigDto>(input.Config.AdditionalInformation);
                var data = GetEquityCardPrice(config, input.IsSignatureImgEmpty);
                // GetEquityCardPrice returns a boxed decimal, so the cast unboxes it directly.
                response.CalculatePrice = (decimal)data;
                return response;
            }
            catch (Exception e)
            {
                // Validation failures thrown by GetEquityCardPrice, such as a bad mobile or age,
                // end up here. The caller then gets the default CalculatePrice instead of an
                // error.
                _logger.LogError(e, "权益卡计算价格出现异常");
                return response;
            }
        }

        /// <summary>
        /// Validates the applicant fields in order and throws at the first failure. It then looks
        /// up a fixed base price from the age band, ensurePlan and isSocial, and adds 99 when
        /// benefit is 1. Example: age band 2, ensurePlan 1, isSocial 1 gives 615, and benefit 1
        /// makes it 714. ensurePlan or isSocial values other than 0 or 1 match no branch and leave
        /// the base at 0.
        /// </summary>
        private object GetEquityCardPrice(EquityCardPriceCalculateConfigDto config, bool isSignatureImgEmpty)
        {
            _logger.LogInformation("开始计算权益卡价格");
            decimal result = 0m;

            // Missing name or cardNum raises DataNotExistsErrorException. The later checks raise
            // ParameterValueErrorException with the offending field name.
            if (string.IsNullOrEmpty(config.name))
            {
                throw new DataNotExistsErrorException("name");
            }

            if (string.IsNullOrEmpty(config.cardNum))
            {
                throw new DataNotExistsErrorException("cardNum");
            }

            // cardNum must be exactly 18 characters, because GetCustomerAgeType reads fixed
            // positions from it.
            if (config.cardNum.Length != 18)
            {
                throw new ParameterValueErrorException("cardNum");
            }

            if (string.IsNullOrEmpty(config.mobile))
            {
                throw new ParameterValueErrorException("mobile");
            }

            // Requires exactly 11 digits: a leading 1, then a digit from 3 to 9, then nine more
            // digits.
            if (!Regex.IsMatch(config.mobile, "^1[3456789]\\d{9}$"))
            {
                throw new ParameterValueErrorException("mobile");
            }

            // A signature image is required only when the caller says it is not allowed to be
            // empty.
            if (!isSignatureImgEmpty && string.IsNullOrEmpty(config.signatureImg))
            {
                throw new ParameterValueErrorException("signatureImg");
            }


            // 对生育周数判断
            if (config.BirthWeeks != null)
            {
                // When BirthWeeks is supplied, a value of 34 or more is rejected; values below 34
                // and a missing BirthWeeks both pass.
                if (config.BirthWeeks.Weeks >= 34)
                {
                    throw new ParameterValueErrorException("BirthWeeks");
                }
            }

            // 解析身份证号码获取年龄
            var ageType = GetCustomerAgeType(config.cardNum);

            // Age type 0 covers three cases: a wrong length, an odd 17th character, and an age
            // outside 18 to 45. All three are rejected below.
            _logger.LogInformation("年龄类别：{AgeType}", ageType);

            // 如果年龄类型无效
            if (ageType == 0)
            {
                throw new ParameterValueErrorException("ageType");
            }


            // Each age band has its own four prices for the ensurePlan and isSocial combinations.
            // Bands are tried from 1 to 4, and within a band the first matching pair wins.
            if (ageType == 1)
            {
                if (config.ensurePlan == 0 && config.isSocial == 1) result = 365;
                else if (config.ensurePlan == 0 && config.isSocial == 0) result = 1360;
                else if (config.ensurePlan == 1 && config.isSocial == 1) result = 575;
                else if (config.ensurePlan == 1 && config.isSocial == 0) result = 2095;
            }
            else if (ageType == 2)
            {
                if (config.ensurePlan == 0 && config.isSocial == 1) result = 405;
                else if (config.ensurePlan == 0 && config.isSocial == 0) result = 1465;
                else if (config.ensurePlan == 1 && config.isSocial == 1) result = 615;
                else if (config.ensurePlan == 1 && config.isSocial == 0) result = 2195;
            }
            else if (ageType == 3)
            {
                if (config.ensurePlan == 0 && config.isSocial == 1) result = 475;
                else if (config.ensurePlan == 0 && config.isSocial == 0) result = 1615;
                else if (config.ensurePlan == 1 && config.isSocial == 1) result = 695;
                else if (config.ensurePlan == 1 && config.isSocial == 0) result = 2405;
            }
            else if (ageType == 4)
            {
                if (config.ensurePlan == 0 && config.isSocial == 1) result = 575;
                else if (config.ensurePlan == 0 && config.isSocial == 0) result = 1865;
                else if (config.ensurePlan == 1 && config.isSocial == 1) result = 830;
                else if (config.ensurePlan == 1 && config.isSocial == 0) result = 2715;
            }


            // benefit equal to 1 adds 99 on top of whichever base was chosen, including a base of
            // 0.
            if (config.benefit == 1) result += 99;/*有加福保障 加99*/

            _logger.LogInformation($"权益卡价格：{result}");
            return result;
        }

        /// <summary>
        /// Maps an 18-character cardNum to an age band from 1 to 4, or 0 when it is rejected.
        /// int.Parse throws on non-digit characters at the positions read, so callers see a
        /// FormatException rather than 0.
        /// </summary>
        private static int GetCustomerAgeType(string cardNum)
        {
            // 检查身份证号码长度
            if (cardNum.Length != 18)
            {
                return 0; // 无效身份证号码
            }

            // 获取第17位数字，判断性别（单数为男性，双数为女性）
            string second17Digit = cardNum.Substring(16, 1);
            // The 17th character (index 16) must be even; an odd digit returns 0.
            if (int.Parse(second17Digit) % 2 == 1)
            {
                return 0; // 男性
            }

            // 获取出生日期
            string birthDateString = cardNum.Substring(6, 4);
            // Characters at index 6 to 9 are read as the birth year and index 10 to 13 as MMdd.
            // The age is the current year minus the birth year, reduced by one when the birth MMdd
            // is still ahead of today's MMdd.
            var birthDateStringTwo = int.Parse(cardNum.Substring(10, 4));
            var timeNow = int.Parse(DateTime.Now.ToString("MMdd"));
            var age = DateTime.Now.Year - int.Parse(birthDateString);
            // Example: a birth year 30 years before the current year with a birth MMdd of 1231
            // gives 30, and it drops to 29 on any earlier day of the year.
            if (birthDateStringTwo> timeNow) age--;

            // Bands are tried in order 18–30, 31–35, 36–40, 41–45. IsBetween is used here as an
            // inclusive range, so the bands meet without gaps.
            if (age.IsBetween(18, 30))
            {
                return 1; // 18-30岁
            }
            else if (age.IsBetween(31, 35))
            {
                return 2; // 31-35岁
            }
            else if (age.IsBetween(36, 40))
            {
                return 3; // 36-40岁
            }
            else if (age.IsBetween(41, 45))
            {
                return 4; // 41-45岁
            }
            else
            {
                // Ages under 18 or over 45 fall through to 0, which GetEquityCardPrice rejects.
                return 0; // 无效年龄
            }
        }

        /// <summary>
        /// 创建订单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<OrderPayResponseDto> CreateOrderFunctionAsync(EquityCardOrderCreateDto input)
        {
            var response = new OrderPayResponseDto();

            // Both the application and the site must exist for SiteCode; otherwise an empty
            // response is returned before anything is written.
            var applicationData = await _applicationsRepository.FindAsync(x => x.Code == input.SiteCode);
            if (applicationData == null) return response;

            var siteData = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode);
            if (siteData == null) return response;

            var card = await _equityCardsRepository.FindAsync(input.EquityCardId);

            if (card == null) return response;

            // The card's list price is the default amount. It is replaced when the config carries
            // applicant details.
            var totalAmount = card.Price;

            var price = input.Config;
            // Any one of name, cardNum or mobile counts as supplied details. A calculated price of
            // exactly 0 then aborts order creation with an empty response.
            if (price != null && (price.name != null || price.cardNum != null || price.mobile != null))
            {
                var response1 = await CalculatePriceAsync(input);
                if (response1.CalculatePrice == 0.00m) return response;
                totalAmount = response1.CalculatePrice;
            }

            // Validation runs before the lock is taken and before any order number is generated.
            await _orderManager.ValidationCheckCreateEquityCardOrderCreateAsync(input);


            // await using releases the per-user lock when the method returns, including the early
            // return after a cancelled payment and any exception.
            await using var distributedLock = await _distributedLockFactory.CreateLockAsync($"User_Lock_Key_{CurrentUser.Id}", TimeSpan.FromSeconds(10));

            #region 订单

            var queryable = await _ordersRepository.GetQueryableAsync();

            //生成唯一订单号
            var orderNo = await _orderManager.TryGeneratingUniqueOrderNumberAsync(input.SiteCode);
            // The order is created with the final totalAmount, which is either the calculated or
            // the list price, as both its amounts. The card's UnionId from the input is attached
            // to the order.
            var order = await _orderManager.CreateEquityCardOrderAsync(orderNo, input.SiteCode, input.UserName, input.UserId, 0, "", input.UserRealName, input.MemberId, input.UserPhone,
                0, input.DeliveryType, 0, 0, 0, totalAmount, totalAmount, 0, "", "", EquityCardUnionId: input.UnionId);

            /*添加订单日志*/
            await _orderManager.CreateOrderLogAsync(input.SiteCode, order, OrderLogType.Create, true, input.UserId, input.UserRealName);
            #endregion

            #region 订单商品

            // The goods line always has quantity 1 at card.Price, even when the order total came
            // from the calculator. It links to input.OrderId when that is supplied, and to the new
            // order's Id otherwise.
            await _orderGoodsManager.CreateEquityCardOrderGoodsAsync(input.SiteCode, input.UserId, input.UserName, card, input.OrderId ?? order.Id, orderNo, 1, card.Price, input.MemberId, input.UserPhone);

            #endregion

            // The second argument requests an immediate save, so the order row exists before the
            // payment step reads or cancels it.
            await _ordersRepository.InsertAsync(order, true);

            var totalAmountAll = totalAmount;


            // These values are replaced below by the result of OrderPayFunctionAsync.
            response.BeUsedOrderNo = orderNo;
            response.BeUsedMoney = totalAmountAll;
            response.BeUsedMoneyCompare = "1";
            response.IsTotalOrder = false;


            // The pay request reuses the order number as OutTradeNo and OrderNo. The card name
            // serves as the subject and as the fallback synopsis.
            var payRequestDto = new OrderPayInfoRequestDto
            {
                OutTradeNo = orderNo,
                AppId = input.AppId,
                TenantId = applicationData.TenantId,
                NotifyUrl = "",
                UserId = input.UserId,
                UserName = input.UserName,
                StockServerName = input.StockServerName,
                BeUsedMoney = totalAmountAll,
                BeUsedOrderNo = orderNo,
                BeUsedMoneyCompare = "1",
                ReturnUrl = "",
                TotalAmount = totalAmountAll,

                OrderNo = orderNo,

                Subject = card.Name,
                EquityCardName = card.Name
            };

            #region 支付

            // The response from the payment step becomes the method's result.
            response = await OrderPayFunctionAsync(payRequestDto);

            // A response without an AppId is treated as a failed payment setup. The saved order is
            // cancelled and that response is returned.
            if (response.AppId == null)
            {
                /* 取消订单处理*/
                await _orderManager.UpdateOrderCancel(order, 0);
                return response;
            }

            #endregion

            return response;
        }

        /// <summary>
        /// 订单支付请求
        /// </summary>
        /// <param name="payRequestDto"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<OrderPayResponseDto> OrderPayFunctionAsync(OrderPayInfoRequestDto payRequestDto)
        {
            var response = new OrderPayResponseDto();

            try
            {
                _logger.LogInformation($"权益卡购买UserId:{CurrentUser.Id}");
                // Finds the application client for the paying app. Its Id is compared below with
                // each login's LoginProvider string and with each provider-key row's
                // ApplicationClientId.
                var applicationClient = await _applicationClientsRepository.FindAsync(x => x.ApplicationId == payRequestDto.AppId);

                var iUser = await _identityUserRepository.FindAsync(CurrentUser.Id ?? Guid.Empty);
                if (iUser != null)
                {
                    _logger.LogInformation("权益卡购买userlogin查询");
                    // Prefers the login whose LoginProvider matches this client. Otherwise it
                    // falls back to the first login of any other provider.
                    var userLogin = iUser.Logins.FirstOrDefault(x => x.LoginProvider == applicationClient.Id.ToString())
                                    ?? iUser.Logins.FirstOrDefault(x => x.LoginProvider != applicationClient.Id.ToString());
                    if (userLogin != null)
                    {
                        _logger.LogInformation("权益卡购买userLoginsProviderKeys查询:" + userLogin.ProviderKey);
                        // ProviderKey is parsed as a Guid to find the provider-key row. A key that
                        // is not a Guid makes Guid.Parse throw, which the catch below logs and
                        // rethrows.
                        var userLoginsProviderKeys = await _userLoginsProviderKeysRepository.FindAsync(x => x.Id == Guid.Parse(userLogin.ProviderKey));
                        // When the row belongs to another client, the row with the same UnionId
                        // under this client is looked up instead. If none exists the variable
                        // becomes null and the 401 path follows.
                        if (userLoginsProviderKeys != null && !userLoginsProviderKeys.ApplicationClientId.Equals(applicationClient.Id))
                        {
                            _logger.LogInformation($"权益卡购买loginProvider不同,userLoginsProviderKeys查询:{userLoginsProviderKeys.Id}");
                            userLoginsProviderKeys = await _userLoginsProviderKeysRepository.FindAsync(x =>
                                x.UnionId == userLoginsProviderKeys.UnionId && x.ApplicationClientId == applicationClient.Id
                                );
                        }

                        // An OpenId under the current client is required before the payment step
                        // goes on.
                        if (userLoginsProviderKeys != null && !userLoginsProviderKeys.OpenId.IsNullOrEmpty())
                        {
                            _logger.LogInformation($"ProviderKeys:{userLoginsProviderKeys.Id},LoginProvider:{applicationClient.Id},openId={userLoginsProviderKeys.OpenId}");

                            //支付处理
                            if (payRequestDto.Synopsis.IsNullOrEmpty())
                            {
                                payRequestDto.Synopsis = payRequestDto.EquityCardName;
                            }

                            // The external trade number is derived from the order number and
                            // stored together with it in the behavior record.
                            var outTradeNumber = IdWorkHelper.CreateOutTradeNumber(payRequestDto.OrderNo);
                            //创建订单用户行为记录表
                            var behaviorRecord =
                                await _behaviorRecordManager.CreateAsync(iUser.Id, payRequestDto.OrderNo, outTradeNumber, PaymentStatus.PayingUnpaid);

                            // The behavior record starts with status PayingUnpaid. The response is
                            // returned as constructed here, without an AppId.
                            await _behaviorRecordRepository.InsertAsync(behaviorRecord);
                            return response;
                        }
                    }
                }

                // Reached when no identity user, matching login or OpenId is found. The HTTP
                // status is set to 401 and the empty response is still returned as the result.
                _httpContextAccessor.HttpContext.Response.StatusCode = 401;
                return response;
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown, so a failure here ends CreateOrderFunctionAsync
                // before its cancel check runs.
                _logger.LogError(e, "添加订单后微信下单异常");
                throw;
            }
        }

        /// <summary>
        /// 权益卡订单支付回调
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<OrderPayCallbackResponseDto> OrderPayCallbackFunctionAsync(Guid appId)
        {
            var response = new OrderPayCallbackResponseDto();
            try
            {
                //获取http请求的头
                var heads = _httpContextAccessor.HttpContext.Request.Headers;
                //获取请求主体
                var body = _httpContextAccessor.HttpContext.Request.Body;
                //把请求主体流解析为Stream
                using var reader = new StreamReader(body, Encoding.UTF8);
                // The raw body is read to the end as UTF-8 text and logged along with appId; it is
                // not parsed further here.
                var content = await reader.ReadToEndAsync();
                _logger.LogInformation("回调请求appId：{appId}", appId);
                _logger.LogInformation("回调请求content：{content}", content);


                // Any request whose body can be read is answered with SUCCESS.
                response.code = "SUCCESS";
                return response;
            }
            catch (Exception e)
            {
                // Only an exception while reading or logging turns the answer into FAIL; it is not
                // rethrown.
                response.code = "FAIL";
                _logger.LogError(e, "回调请求接口异常");
                return response;
            }
        }

        /// <summary>
        /// 处理用户权益卡信息创建
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="equityCardId"></param>
        /// <param name="siteCode"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task AddEquityCardRecordStatisticsInfo(Guid userId, Guid equityCardId, string siteCode)
        {
            // Creates a zeroed statistics row only when the user has none for this card, so
            // repeated calls for the same user and card add no duplicates.
            var userStatisticsInfo = await _cardUserStatisticsInfoRepository.FindAsync(x => x.UserId == userId && x.EquityCardId == equityCardId);
            if (userStatisticsInfo == null)
            {
                _logger.LogInformation("分销佣金信息记录,新增userStatisticsInfo");
                var userStatisticsInfoCreate =
                    await _equityCardUserStatisticsInfoManager.CreateAsync(siteCode, userId, equityCardId, 0, 0, 0, 0, 0, 0);

                await _cardUserStatisticsInfoRepository.InsertAsync(userStatisticsInfoCreate);
            }

            // The level check is per user and not per card or site: a user who already has any
            // level row keeps it.
            var userLevel = await _equityCardDistributionUserLevelsRepository.FindAsync(x => x.UserId == userId);
            if (userLevel == null)
            {
                // New users get the level named LV.0 for the record's site. Without such a level
                // no user-level row is created and no error is raised.
                var level = await _equityCardDistributionLevelsRepository.FindAsync(x => x.Name == "LV.0" && x.SiteCode == siteCode);
                if (level != null)
                {
                    var userLevelCreate = await _equityCardDistributionUserLevelsManager.CreateAsync(siteCode, userId, level.Id);

                    await _equityCardDistributionUserLevelsRepository.InsertAsync(userLevelCreate);
                }
            }
        }

        /// <summary>
        /// 医加壹、分销开通
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        [RemoteService(IsEnabled = false)]
        [UnitOfWork]
        public async Task<EquityCardDistributionRegisterYjyResponseDto> RegisterYjyFunctionAsync(Guid recordId)
        {
            try
            {
                var response = new EquityCardDistributionRegisterYjyResponseDto();
                // An empty response is returned when the record is missing or when its order,
                // found by OrderNo, is missing or not in status Finish.
                var record = await _equityCardRecordsRepository.FindAsync(x => x.Id == recordId);

                if (record == null) return response;

                var order = await _ordersRepository.FindAsync(x => x.No == record.OrderNo);

                if (order == null || order.Status != OrderStatus.Finish) return response;

                _logger.LogInformation($"yjyRegisterRecord is null userId:{record.UserId}");
                // By default the validity runs from now for one year.
                var validityStartTime = DateTime.Now;
                var validityEndTime = DateTime.Now.AddYears(1);
                var isRenewal = false;

                // Picks the user's other record for the same card with the latest ValidityEndTime;
                // the current record is excluded.
                var recordLatest = (await _equityCardRecordsRepository.GetListAsync(x =>
                        x.UserId == record.UserId && x.Id != record.Id && x.EquityCardId == record.EquityCardId))
                    .MaxBy(s => s.ValidityEndTime);

                if (recordLatest != null)
                {
                    // If that earlier record is still valid, its start is kept and its end is
                    // extended by one year, so time left is not lost. Example: an earlier record
                    // ending in three months yields an end one year after that. An expired earlier
                    // record keeps the default window from now.
                    if (recordLatest.ValidityEndTime > DateTime.Now)
                    {
                        validityStartTime = recordLatest.ValidityStartTime;
                        validityEndTime = recordLatest.ValidityEndTime.AddYears(1);
                    }
                    isRenewal = true;
                }

                // The manager sets the new window on the entity; the repository update persists
                // it.
                await _equityCardRecordsManager.UpdateValidaTime(record, validityStartTime, validityEndTime);

                await _equityCardRecordsRepository.UpdateAsync(record);
                // Evicted because the validity times cached for this record have just changed.
                await _equityCardRecordsCache.RemoveAsync($"Equity_Cards_Record_{record.Id}");
                var equityCards = await _equityCardsRepository.FindAsync(x => x.Id == record.EquityCardId);
                // Only cards with IsDistribution set and Code BanMiVIP get a distribution user
                // code, statistics and level rows, and a stream entry. Other cards stop after the
                // validity update.
                if (equityCards != null && equityCards.IsDistribution && equityCards.Code == "BanMiVIP")
                {
                    await _equityCardDistributionUserCodesAppService.CreateAsync(record.UserId);
                    // 保存发放的分销信息
                    await AddEquityCardRecordStatisticsInfo(record.UserId, record.EquityCardId, record.SiteCode);


                    // 发送流缓存
                    var streamList = new List<NameValueEntry>()
                    {
                        new("UserId", record.UserId.ToString()),
                        new("OrderNo", order.No),
                        new("RecordId", record.Id.ToString())
                    };
                    // The entry carries UserId, OrderNo and RecordId; it is written after the
                    // statistics rows are created.
                    await _distributedCacheExtension.StreamAddManyAsync("ECCCKey", streamList);
                }
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "医加壹、分销开通出现异常");
                throw;
            }
        }

        /// <summary>
        /// 获取个人权益卡购买信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<List<UserEquityCardsDto>> GetRecordFunctionAsync(Guid userId)
        {
            List<UserEquityCardsDto> response = new();
            try
            {
                //获取个人权益卡信息
                var equityCardList = await _equityCardRecordsRepository.GetListAsync(x => x.UserId == userId);
                // Maps every record of the user without filtering by site or validity. Any
                // exception is ignored and an empty list is returned.
                if (equityCardList != null)
                {
                    List<UserEquityCardsDto> list = new();
                    foreach (var equityCard in equityCardList)
                    {
                        var equityCardInfo = new UserEquityCardsDto
                        {
                            UserId = equityCard.UserId,
                            UserName = equityCard.UserName,
                            EquityCardId = equityCard.EquityCardId,
                            EquityCardName = equityCard.EquityCardName,
                            ValidityStartTime = equityCard.ValidityStartTime,
                            ValidityEndTime = equityCard.ValidityEndTime,
                            Remark = equityCard.Remark,
                            CreateDate = equityCard.CreateDate
                        };
                        list.Add(equityCardInfo);
                    }

                    response = list;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Holds either the full mapped list or the empty list created at the start.
            return response;
        }


        #region 批量查询

        /// <summary>
        /// 根据Id获取权益卡购买记录
        /// </summary>
        /// <param name="id">权益卡购买记录Id</param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public virtual async Task<EquityCardRecordsDto> GetByIdAsync(Guid id)
        {
            var response = new EquityCardRecordsDto();
            try
            {
                // Reads straight from the repository with no cache; any exception is logged and
                // rethrown rather than mapped to an empty DTO.
                var equityCardRecords = await _equityCardRecordsRepository.GetAsync(id);
                if (equityCardRecords == null) return response;
                var equityCardRecordsDto = ObjectMapper.Map<EquityCardRecords, EquityCardRecordsDto>(equityCardRecords);
                response = equityCardRecordsDto;
                return response;
            }
            catch (Exception e)
            {
                // Unlike SelectFunctionAsync, this read rethrows after logging, so callers must
                // handle failures themselves.
                _logger.LogError(e, "根据Id获取权益卡购买记录出现异常");
                throw;
            }
        }
        #endregion

    }
}
