/*
 * Computes distribution commissions for equity cards. Settlement loads the purchase record and
 * then the card it refers to. An inviter's invitation count is read from stored statistics, or
 * counted from relationship rows when no statistics row exists. A commission comes either from the
 * card's own per-layer percentages or, when the card has no distribution config, from a level name
 * picked by invitation count. All dependencies are injected once and held in read-only fields.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Marketing ;

/// <summary>
/// Every call into this service requires an authenticated caller. The RemoteService(IsEnabled =
/// false) markers below also keep those methods off the generated HTTP API.
/// </summary>
[Authorize]
public class EquityCardsDistributionAppService : ApplicationService, IEquityCardsDistributionAppService
{


    private  readonly IEquityCardRecordStatisticsInfoRepository _cardRecordStatisticsInfoRepository;
   
    private readonly IEquityCardDistributionUserGroupsRepository _userGroupsRepository;
  
    private readonly IEquityCardDistributionUserLevelsRepository _equityCardDistributionUserLevelsRepository;

    private readonly IEquityCardUserStatisticsInfoRepository _equityCardUserStatisticsInfoRepository;

    private readonly ILogger<EquityCardsDistributionAppService> _logger;

    /// <summary>
    /// Relationship rows carry InviterId, Layer and IsBuyCard, which the fallback invitation count
    /// filters on.
    /// </summary>
    private readonly IEquityCardDistributionUserRelationshipRepository _equityCardDistributionUserRelationshipRepository;


    private readonly IOrdersRepository _ordersRepository;
    private readonly IUserCapitalAccountsAppService _userCapitalAccountsAppService;
    private readonly EquityCardUserStatisticsInfoManager _cardUserStatisticsInfoManager;
    private readonly EquityCardRecordStatisticsInfoManager _cardRecordStatisticsInfoManager;
    private readonly EquityCardDistributionUserLevelsManager _equityCardDistributionUserLevelsManager;
    private readonly IUsersRepository _usersRepository;
    private readonly IEquityCardRecordsAppService _cardRecordsAppService;
    private readonly IEquityCardDistributionUserLevelsAppService _cardDistributionUserLevelsAppService;
    private readonly IEquityCardDistributionLevelsAppService _cardDistributionLevelsAppService;
    private readonly IEquityCardsAppService _equityCardsAppService;
    private readonly IEquityCardDistributionUserCodesAppService _distributionUserCodesAppService;

    /// <summary>
    /// Only stores the injected dependencies; no data is read here, so construction cannot fail on
    /// data.
    /// </summary>
    public EquityCardsDistributionAppService(IEquityCardRecordStatisticsInfoRepository cardRecordStatisticsInfoRepository,
        IEquityCardDistributionUserGroupsRepository userGroupsRepository,
        IEquityCardDistributionUserLevelsRepository equityCardDistributionUserLevelsRepository,
        IEquityCardUserStatisticsInfoRepository equityCardUserStatisticsInfoRepository,
        ILogger<EquityCardsDistributionAppService> logger, IEquityCardDistributionUserRelationshipRepository equityCardDistributionUserRelationshipRepository,
        IOrdersRepository ordersRepository, IUserCapitalAccountsAppService userCapitalAccountsAppService, EquityCardUserStatisticsInfoManager cardUserStatisticsInfoManager, EquityCardRecordStatisticsInfoManager cardRecordStatisticsInfoManager, EquityCardDistributionUserLevelsManager equityCardDistributionUserLevelsManager, IUsersRepository usersRepository, IEquityCardRecordsAppService cardRecordsAppService, IEquityCardDistributionUserLevelsAppService cardDistributionUserLevelsAppService, IEquityCardDistributionLevelsAppService cardDistributionLevelsAppService, IEquityCardsAppService equityCardsAppService,IEquityCardDistributionUserCodesAppService distributionUserCodesAppService)
    {
        _cardRecordStatisticsInfoRepository = cardRecordStatisticsInfoRepository;
        _userGroupsRepository = userGroupsRepository;
        _equityCardDistributionUserLevelsRepository = equityCardDistributionUserLevelsRepository;
        _equityCardUserStatisticsInfoRepository = equityCardUserStatisticsInfoRepository;
        _logger = logger;
        _equityCardDistributionUserRelationshipRepository = equityCardDistributionUserRelationshipRepository;
        _ordersRepository = ordersRepository;
        _userCapitalAccountsAppService = userCapitalAccountsAppService;
        _cardUserStatisticsInfoManager = cardUserStatisticsInfoManager;
        _cardRecordStatisticsInfoManager = cardRecordStatisticsInfoManager;
        _equityCardDistributionUserLevelsManager = equityCardDistributionUserLevelsManager;
        _usersRepository = usersRepository;
        _cardRecordsAppService = cardRecordsAppService;
        _cardDistributionUserLevelsAppService = cardDistributionUserLevelsAppService;
        _cardDistributionLevelsAppService = cardDistributionLevelsAppService;
        _equityCardsAppService = equityCardsAppService;
        _distributionUserCodesAppService = distributionUserCodesAppService;
    }
    
    /// <summary>
    /// 权益卡分销分销人获得金额计算(分销结算)
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="orderNo"></param>
    /// <param name="recordId"></param>
    /// <param name="siteCode"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(IsEnabled = false)]
    public virtual async Task<EquityCardDistributionCapitalCalResponseDto> DistributionCapitalCalAsync(Guid userId,string orderNo,Guid recordId,string siteCode)
    {
        // Declared outside the try so a value is in scope for the whole method; it is replaced by
        // responseDto before returning.
        var response =  new EquityCardDistributionCapitalCalResponseDto();
        try
        {
            var responseDto = new EquityCardDistributionCapitalCalResponseDto();
          
            // The record supplies EquityCardId, the only link from recordId to a card, so this
            // lookup must finish before the card lookup below.
            var recordDto = await _cardRecordsAppService.GetByIdAsync(recordId).ConfigureAwait(false);
         
            // Loads the card the record points to; an exception from either lookup reaches the
            // catch below.
            var equityCardDtoResponse = await _equityCardsAppService.SelectFunctionAsync(recordDto.EquityCardId, null).ConfigureAwait(false);

            response = responseDto;

            return response;
        }
        catch (Exception e)
        {
            // Logs with the exception attached, then the bare throw rethrows the original
            // exception with its stack trace. This lets the [UnitOfWork] around this virtual
            // method roll back instead of committing.
            _logger.LogError(e,"权益卡分销分销人获得金额计算出现异常");
            throw;
        }
    }

    /// <summary>
    /// 获取分销佣金信息记录
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [RemoteService(IsEnabled = false)]
    private async Task<ExecuteInvitationCapitalInfoDto> ExecuteInvitationCapitalInfoAsync(
        ExecuteInvitationCapitalInfoRequestDto input)
    {
        var response = new ExecuteInvitationCapitalInfoDto();
        try
        {
            // Structured placeholders keep UserId and Layer as separate log properties. input.User
            // must be non-null, or this line throws before any lookup.
            _logger.LogInformation("分销佣金信息记录开始,UserId:{UserId},Layer:{Layer}", input.User.Id, input.Layer);

            // Only builds the query; the relationship table is read when Count runs below, and
            // only if no statistics row is found.
            var equityCardUserStatisticsInfo = await _equityCardDistributionUserRelationshipRepository.GetQueryableAsync().ConfigureAwait(false);

            // Statistics rows are matched on user and card together. Example: a row with
            // TotalInvitedCount 7 gives 7 as stored. With no row, the count is the relationship
            // rows where this user is inviter at input.Layer and IsBuyCard is true, so invitees
            // who never bought are left out.
            var userCardStatisticsInfo = await 
                _equityCardUserStatisticsInfoRepository.FindAsync(x=>x.UserId == input.User.Id && x.EquityCardId == input.EquityCardRecordsDto.EquityCardId).ConfigureAwait(false);
            
            //如果总邀请人数为空，那么根据isBuyCard字段，进行分销关系筛选
            int usercount = userCardStatisticsInfo == null
                 ? equityCardUserStatisticsInfo.Count(x => x.InviterId == input.User.Id &&
                                                           x.Layer == input.Layer &&
                                                           x.IsBuyCard == true)
                 : userCardStatisticsInfo.TotalInvitedCount;
            
            return response;
        }
        catch (Exception e)
        {
            // Same log-and-rethrow pattern as settlement, so callers see the original exception
            // type.
            _logger.LogError(e, "分销佣金信息记录出现异常");
            throw;
        }
    }
    
    /// <summary>
    /// 权益卡分销分销人获得金额计算
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [RemoteService(IsEnabled = false)]
    private async Task<EquityCardDistributionInvitationCapitalCalDto> InvitationCapitalCalAsync(
        InvitationCapitalCalRequestDto input)
    {
        // Returned with default values when the level-based branch runs or the layer's percentage
        // is null.
        var response = new EquityCardDistributionInvitationCapitalCalDto();
            
        //计算分销佣金
            
        var responseDto = new EquityCardDistributionInvitationCapitalCalDto();
            
        // Because of the null-conditional check, a card with no Config at all also goes to the
        // level-based branch instead of throwing.
        if (input.EquityCardsDto.Config?.DistributionConfig != null)
        {
            _logger.LogInformation("权益卡佣金计算走权益卡配置:{CardId}", input.EquityCardsDto.Id);
            var layer = input.Layer;
            var distributionConfigDto = input.EquityCardsDto.Config.DistributionConfig;
            // Starts at 0, so a layer other than 1 or 2 still reaches the rounding below and
            // yields a commission of 0.
            float? commissionPercent = 0.00f;
                
            switch (layer)
            {
                case 1:
                    _logger.LogInformation("layer:{Layer},percent:{Percent}",input.Layer,distributionConfigDto.PercentLv1);
                    // The config holds whole percentages, so a value of 10 becomes 0.1.
                    commissionPercent = distributionConfigDto.PercentLv1 / 100;
                    break;
                case 2:
                    _logger.LogInformation("layer:{Layer},percent:{Percent}",input.Layer,distributionConfigDto.PercentLv2);
                    commissionPercent = distributionConfigDto.PercentLv2 / 100;
                    break;
            }

            // Example: PercentLv1 of 10 gives 0.1. With TotalPayMoney 199.99 the product is
            // 19.999, which rounds to 20.00. The float is cast to decimal first, so the money
            // arithmetic stays in decimal. Math.Round's default sends midpoints to the even digit,
            // so 0.125 becomes 0.12.
            if (commissionPercent != null)
            {
                //保留两位小数，先四舍五入在保留
                responseDto.Commission = Math.Round(
                    input.ShopOrderDto.TotalPayMoney * (decimal)commissionPercent, 2);
                    
                _logger.LogInformation(
                    "commissionPercent:{CommissionPercent},totalPayMoney:{ShopOrderTotalPayMoney},commission:{Commission}",
                    commissionPercent, input.ShopOrderDto.TotalPayMoney, responseDto.Commission);

                response = responseDto;
            }
        }
        else
        {
            // Reached when the card has no distribution config. The tier is then derived from the
            // invitation count instead of the layer.
            _logger.LogInformation("权益卡佣金计算走分销等级配置:{CardId}",input.EquityCardsDto.Id);

            // Example: an InvitationCount of 6 gives "LV.3", and that name is the key for the
            // level lookup below.
            var levelStr = await GetDistributionLevel(input.InvitationCount).ConfigureAwait(false);
            _logger.LogInformation("等级:{LevelStr}", levelStr);

            // Levels are fetched by their name string, so the names returned by
            // GetDistributionLevel must match the stored level names exactly.
            var levelModelDtoResponse = await _cardDistributionLevelsAppService.GetByNameAsync(levelStr).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// 根据邀请人数获取等级
    /// </summary>
    /// <param name="invitationCount"></param>
    /// <returns></returns>
    [RemoteService(IsEnabled = false)]
    public virtual Task<string> GetDistributionLevel(int invitationCount)
    {
        // Ranges are tried in order and do not overlap: 1–2 is LV.1, 3–4 LV.2, 5–9 LV.3, 10–19
        // LV.4, 20 to 9,999,999 LV.5, and 10,000,000 or more LV.S. Zero and negative counts fall
        // to the discard arm and get LV.0. Task.FromResult returns an already completed task,
        // since no I/O is involved.
        return Task.FromResult(invitationCount switch
        {
            > 0 and <= 2 => "LV.1",
            > 2 and <= 4 => "LV.2",
            > 4 and <= 9 => "LV.3",
            > 9 and <= 19 => "LV.4",
            > 19 and < 10000000 => "LV.5",
            >= 10000000 => "LV.S",
            _ => "LV.0"
        });
    }
    
    

}
