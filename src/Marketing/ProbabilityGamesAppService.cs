using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Site.Application;
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Shop;
using RedLockNet;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// Every method needs a signed-in caller, because the per-user queries below filter only by
    /// CurrentUser.Id.
    /// </summary>
    [Authorize]
    public class ProbabilityGamesAppService : ApplicationService, IProbabilityGamesAppService
    {

        #region 注入依赖
        private readonly IProbabilityGamesRepository _probabilityGamesRepository;
        private readonly IProbabilityGamePrizesRepository _probabilityGamePrizesRepository;
        private readonly IProbabilityGameRecordsRepository _probabilityGameRecordsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly ProbabilityGameRecordsManager _probabilityGameRecordsManager;
        private readonly ProbabilityGamePrizesManager _probabilityGamePrizesManager;
        private readonly IShopCouponsAppService _shopCouponsAppService;
        private readonly IDistributedLockFactory _distributedLockFactory;

        /// <summary>
        /// The constructor only stores the dependencies that the ABP container supplies.
        /// </summary>
        public ProbabilityGamesAppService(
            IProbabilityGamesRepository probabilityGamesRepository,
            IProbabilityGamePrizesRepository probabilityGamePrizesRepository,
            IProbabilityGameRecordsRepository probabilityGameRecordsRepository,
            IUsersRepository usersRepository,
            ProbabilityGameRecordsManager probabilityGameRecordsManager,
            ProbabilityGamePrizesManager probabilityGamePrizesManager,
            IShopCouponsAppService shopCouponsAppService,
            IDistributedLockFactory distributedLockFactory)
        {
            _probabilityGamesRepository = probabilityGamesRepository;
            _probabilityGamePrizesRepository = probabilityGamePrizesRepository;
            _probabilityGameRecordsRepository = probabilityGameRecordsRepository;
            _usersRepository = usersRepository;
            _probabilityGameRecordsManager = probabilityGameRecordsManager;
            _probabilityGamePrizesManager = probabilityGamePrizesManager;
            _shopCouponsAppService = shopCouponsAppService;
            _distributedLockFactory = distributedLockFactory;
        }
        #endregion

        #region 获取概率游戏

        /// <summary>
        /// 获取概率游戏
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<GetProbabilityGamesResponseDto> GetProbabilityGamesAsync(Guid id)
        {
            // The response starts as an empty DTO. An unknown, disabled, not-yet-started or ended
            // game, and any exception caught below, all give the caller an empty object rather
            // than null.
            var response = new GetProbabilityGamesResponseDto();
            try
            {
                //判断是否在该时间内
                var probabilityGames = await _probabilityGamesRepository.GetListAsync(x => x.Id == id && x.Status == ProbabilityGamesStatus.Enable).ConfigureAwait(false);
                // Only enabled games with this exact id are fetched, and the first is used. A null
                // result means the game is missing or disabled.
                var probabilityGamesModel = probabilityGames.FirstOrDefault();
                if (probabilityGamesModel == null)
                {
                    response = new GetProbabilityGamesResponseDto();
                    return response;
                }
                //大于开始时间
                if (probabilityGamesModel.StartDate > DateTime.Now && probabilityGamesModel.EndDate > DateTime.Now)
                {
                    //判断没进行
                    response = new GetProbabilityGamesResponseDto();
                    return response;

                }
                //大于结束时间
                if (probabilityGamesModel.StartDate < DateTime.Now && probabilityGamesModel.EndDate < DateTime.Now)
                {
                    //判断已结束 概率游戏不处理
                    response = new GetProbabilityGamesResponseDto();
                    return response;
                }
                var probabilityGamesDto = new GetProbabilityGamesResponseDto();
                JsonHelper.CopyProperties(probabilityGamesModel, probabilityGamesDto);
                // Config is stored on the entity as a JSON string and is parsed into its DTO form
                // only when it is non-empty.
                if (!string.IsNullOrEmpty(probabilityGamesModel.Config))
                    probabilityGamesDto.Config = JsonConvert.DeserializeObject<ProbabilityGamesConfigDto>(probabilityGamesModel.Config);
                // Prizes are attached only when at least one exists, so a game with no prizes
                // leaves the DTO property at its default.
                var probabilityGamePrizes = await _probabilityGamePrizesRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id).ConfigureAwait(false);
                //奖品
                if (probabilityGamePrizes.Count > 0)
                    probabilityGamesDto.ProbabilityGamePrizes = ObjectMapper.Map<List<ProbabilityGamePrizes>, List<PrizesDto>>(probabilityGamePrizes);
                // These are the winning records for the whole game, from every user, not only the
                // caller.
                var probabilityGameRecords = await _probabilityGameRecordsRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id && x.IsWin == true).ConfigureAwait(false);

                if (probabilityGameRecords.Count > 0)
                {
                    #region 中奖记录 手机 奖品......
                    //中奖记录
                    var userIds = probabilityGameRecords.Select(x => x.UserId).ToList();
                    var users = await _usersRepository.GetListAsync(x => userIds.Contains(x.Id)).ConfigureAwait(false);
                    var Records = new List<PrizeRecordsDto>();
                    // Keeps the ten newest wins by CreateDate, newest first.
                    probabilityGameRecords = probabilityGameRecords.OrderByDescending(x => x.CreateDate).Take(10).ToList();
                    foreach (var item in probabilityGameRecords)
                    {
                        var record = new PrizeRecordsDto()
                        {
                            PrizeId = item.PrizeId,
                            PrizeName = item.PrizeName,
                            UserId = item.UserId,
                            RelatedName = item.RelatedName,
                            RelateId = item.RelateId,
                            RewardPointCount = item.RewardPointCount,
                        };
                        var user = users.Where(u => u.Id == item.UserId).FirstOrDefault();
                        if (user != null && !string.IsNullOrEmpty(user.PhoneNumber))
                            record.UserMobile = user.PhoneNumber.Substring(0, 3) + "****" + user.PhoneNumber.Substring(7);
                        Records.Add(record);
                    }
                    #endregion
                    probabilityGamesDto.ProbabilityGameRecords = Records;
                }
                // Remaining plays are computed for the current user after all other game data is
                // filled in. The DTO is assigned to the response last, so an exception anywhere
                // above still returns the empty DTO.
                probabilityGamesDto.RemainderCount = await CheckRemainderCount(probabilityGamesModel).ConfigureAwait(false);
                response = probabilityGamesDto;
            }
            catch (Exception)
            {
            }
            return response;
        }

        /// <summary>
        /// Counts the current user's play records, won or not, against two limits: JoinLimitTime
        /// per period and TotalJoinLimitTime for the whole game. A zero limit means that kind of
        /// limit is not set, and when both are zero the result is 0.
        /// </summary>
        private async Task<int> CheckRemainderCount(ProbabilityGames probabilityGamesModel)
        {
            var result = 0;
            #region 剩余次数
            //每人每次都有任务次数限制都有
            if (probabilityGamesModel.JoinLimitTime != 0 && probabilityGamesModel.TotalJoinLimitTime == 0)
            {
                // Only the Day period is counted here; any other JoinType leaves the result at 0.
                switch (probabilityGamesModel.JoinType)
                {
                    case ProbabilityGamesJoinType.Day:
                        //计算剩余次数
                        var records = await _probabilityGameRecordsRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id && x.UserId == CurrentUser.Id && x.CreateDate.Date == DateTime.Now.Date).ConfigureAwait(false);
                        // Counts records created on today's calendar date. With a limit of 3 and 1
                        // play today the result is 2; with 3 or more plays it stays at 0 instead
                        // of going negative.
                        result = probabilityGamesModel.JoinLimitTime <= records.Count ? 0 : probabilityGamesModel.JoinLimitTime - records.Count;
                        break;
                    default:
                        break;
                }
                //只有活动次数
            }
            else if (probabilityGamesModel.JoinLimitTime == 0 && probabilityGamesModel.TotalJoinLimitTime != 0)
            {
                var totalRecords = await _probabilityGameRecordsRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id && x.UserId == CurrentUser.Id).ConfigureAwait(false);
                // With only the whole-game limit set, a limit of 5 and 2 records gives 3, and 5 or
                // more records gives 0.
                result = probabilityGamesModel.TotalJoinLimitTime <= totalRecords.Count ? 0 : probabilityGamesModel.TotalJoinLimitTime - totalRecords.Count;
            }
            //都有限制
            else if (probabilityGamesModel.JoinLimitTime != 0 && probabilityGamesModel.TotalJoinLimitTime != 0)
            {
                switch (probabilityGamesModel.JoinType)
                {
                    case ProbabilityGamesJoinType.Day:
                        //计算剩余次数
                        var records = await _probabilityGameRecordsRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id && x.UserId == CurrentUser.Id && x.CreateDate.Date == DateTime.Now.Date).ConfigureAwait(false);
                        result = probabilityGamesModel.JoinLimitTime <= records.Count ? 0 : probabilityGamesModel.JoinLimitTime - records.Count;
                        break;
                    default:
                        break;
                }
                //不等于0 再判断活动次数
                if (result != 0)
                {
                    var totalRecords = await _probabilityGameRecordsRepository.GetListAsync(x => x.GameId == probabilityGamesModel.Id && x.UserId == CurrentUser.Id).ConfigureAwait(false);
                    if (probabilityGamesModel.TotalJoinLimitTime <= totalRecords.Count)
                        result = 0;
                    else
                        result = Math.Min(result, probabilityGamesModel.TotalJoinLimitTime - totalRecords.Count);
                }
            }
            #endregion

            return result;

        }
        #endregion

        #region 获取当前用户中奖记录

        /// <summary>
        /// 获取当前用户中奖记录
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<PagedResultDto<GetProbabilityGamesUserRecordsResponseDto>> GetProbabilityGamesUserRecordsAsync(GetProbabilityGamesUserRecordsRequestDto input)
        {
            // This empty paged result is returned as it is if any step below throws.
            var response = new PagedResultDto<GetProbabilityGamesUserRecordsResponseDto>();
            try
            {
                // Page size and skip count come from the request; PageBy applies them after
                // ordering.
                PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };
                // Filters by prize type only when one is given, then always narrows to the current
                // user's winning records.
                var query = (await _probabilityGameRecordsRepository.GetQueryableAsync().ConfigureAwait(false))
                    .WhereIf(input.PrizeType != null, x => x.PrizeType == input.PrizeType)
                    .Where(x => x.UserId == CurrentUser.Id && x.IsWin == true);

                // The total is counted before paging, so it covers every matching record, not just
                // this page.
                long count = query.Count();
                // ToList runs the query before mapping, so the object mapper works on loaded
                // entities rather than inside the database query.
                var list = query.OrderByDescending(x => x.CreateDate).PageBy(requestDto).ToList().Select(x =>
                     ObjectMapper.Map<ProbabilityGameRecords, GetProbabilityGamesUserRecordsResponseDto>(x)).ToList();
                response = new PagedResultDto<GetProbabilityGamesUserRecordsResponseDto>()
                {
                    Items = list,
                    TotalCount = count
                };
            }
            catch (Exception)
            {
            }
            return response;
        }
        #endregion

        #region 获取正在进行中的抽奖活动
        /// <summary>
        /// 获取正在进行中的抽奖活动
        /// </summary>
        [UnitOfWork]
        [RemoteService(IsEnabled = false)]
        public async Task<PagedResultDto<GetInProgressProbabilityGamesResponseDto>> GetInProgressProbabilityGamesAsync(GetInProgressProbabilityGamesRequestDto input)
        {
            var response = new PagedResultDto<GetInProgressProbabilityGamesResponseDto>();
            try
            {
                PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };
                // A game counts as in progress when now falls between its start and end dates
                // inclusive, it is enabled, and it belongs to the requested site.
                var query = (await _probabilityGamesRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.StartDate <= DateTime.Now && x.EndDate >= DateTime.Now && x.Status == ProbabilityGamesStatus.Enable && x.SiteCode == input.SiteCode);
                long count = query.Count();
                // Orders the newest-created games first, by CreationTime rather than by start
                // date.
                var list = query.OrderByDescending(x => x.CreationTime).PageBy(requestDto).ToList().Select(x =>
                     ObjectMapper.Map<ProbabilityGames, GetInProgressProbabilityGamesResponseDto>(x)).ToList();
                response = new PagedResultDto<GetInProgressProbabilityGamesResponseDto>()
                {
                    Items = list,
                    TotalCount = count
                };

            }
            catch (Exception)
            {
            }

            // Exceptions are swallowed above, so a failure shows up as an empty list with a zero
            // total.
            return response;
        }

        #endregion

    }
}
