/*
 * Admin service for probability-based marketing games: it creates, edits, lists, shows and revokes
 * games, and pages through their play records, working through site, game, prize, record and user
 * repositories plus domain managers that build the entities. Create and update share one
 * validation sequence, then write the game, rebuild its prize rows from the request, and seed a
 * default winning record for each existing user matched by two hardcoded mobile numbers. A game's
 * state (进行中, 未开始, 已结束, 已撤销) is never stored; each call derives it by comparing StartDate and
 * EndDate with DateTime.Now together with Status. Every method catches all exceptions, logs them
 * and returns a default response, so callers see failure only as an empty or unset result; the two
 * write methods also roll back the current unit of work.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Uow;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Site;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// 概率型营销游戏 后台应用程序服务。
/// </summary>
[Authorize]
public class ProbabilityGamesAdminAppService(
    ISitesRepository sitesRepository,
    IProbabilityGamesRepository probabilityGamesRepository,
    ProbabilityGamesManager probabilityGamesManager,
    ProbabilityGamePrizesManager probabilityGamePrizesManager,
    IProbabilityGamePrizesRepository probabilityGamePrizesRepository,
    IProbabilityGameRecordsRepository probabilityGameRecordsRepository,
    IUsersRepository usersRepository,
    ProbabilityGameRecordsManager probabilityGameRecordsManager,
    ILogger<ProbabilityGamesAdminAppService> logger)
    : ApplicationService, IProbabilityGamesAdminAppService
{
    /// <summary>
    /// 创建抽奖活动
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>  
    [UnitOfWork]
    public async Task<CreateProbabilityGamesResponseDto> CreateProbabilityGamesAsync(
        CreateProbabilityGamesRequestDto input)
    {
        // Every early validation exit returns this response without setting Result, so any
        // rejected input looks the same to the caller.
        var response = new CreateProbabilityGamesResponseDto();

        try
        {
            // The site is looked up only to confirm that the code exists; the rest of the method
            // uses input.SiteCode, not the fetched site.
            var site = await sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }

            // A game needs at least one prize row; an empty list is rejected before the type
            // checks below.
            if (input.ProbabilityGamePrizes.Count == 0)
            {
                return response;
            }

            // At least one of the two join limits must be non-zero: with both at 0 the request is
            // rejected, while one 0 and one positive passes.
            if (input.TotalJoinLimitTime == 0 && input.JoinLimitTime == 0)
            {
                return response;
            }

            // Together with the next check, the pool must hold at least one 谢谢参与 row and at least
            // one row of any other type, so a pool made only of 谢谢参与 rows, or with none of them,
            // is rejected.
            var NotWinPrizes = input.ProbabilityGamePrizes
                .Where(x => x.Type == PrizeType.谢谢参与).ToList();

            if (NotWinPrizes.Count == 0)
            {
                return response;
            }

            var WinPrizes = input.ProbabilityGamePrizes
                .Where(x => x.Type != PrizeType.谢谢参与).ToList();

            if (WinPrizes.Count == 0)
            {
                return response;
            }

            // The rates of every row, 谢谢参与 included, must total exactly 100; for example 5 + 15 +
            // 80 passes, while 5 + 15 + 70 = 90 returns the empty response.
            if (input.ProbabilityGamePrizes.Sum(x => x.Rate) != 100)
            {
                return response;
            }

            // Config is stored as a JSON string, which GetProbabilityGamesAsync later deserializes
            // into ProbabilityGamesConfigDto; new games are created with Status.启用.
            var probabilityGamesModel = await probabilityGamesManager
                .CreateAsync(input.SiteCode, input.Name, input.Code, input.Type, input.DeductionPointCount, string.Empty,
                    input.Synopsis, input.StartDate, input.EndDate, input.JoinType, 1, input.JoinLimitTime,
                    input.TotalJoinLimitTime, 0, 0, JsonConvert.SerializeObject(input.Config), 0, input.WinCount,
                    input.Rules, input.ShareTitle, input.ShareDescription, input.ThumbImg, Status.启用)
                .ConfigureAwait(false);
            // The game is inserted before its prizes because each prize row needs result.Id as its
            // game id.
            var result = await probabilityGamesRepository.InsertAsync(probabilityGamesModel).ConfigureAwait(false);
            // If the inserted entity reports an empty id, no prizes or records are written and
            // Result below becomes false.
            if (result.Id != Guid.Empty)
            {
                // Prize rows are built one by one through the manager, with item.Count passed in
                // two positions, and are then inserted in a single batch.
                var probabilityGamePrizesList = new List<ProbabilityGamePrizes>();
                foreach (var item in input.ProbabilityGamePrizes)
                {
                    var probabilityGamePrizes = await probabilityGamePrizesManager.CreateAsync(input.SiteCode, result.Id, item.Name, item.Thumb, item.Type, item.RelateId,
                            item.RelatedName, item.PointCount, item.Capital, item.Count, 0, item.Count, item.Rate, 0)
                        .ConfigureAwait(false);
                    probabilityGamePrizesList.Add(probabilityGamePrizes);
                }

                await probabilityGamePrizesRepository.InsertManyAsync(probabilityGamePrizesList).ConfigureAwait(false);

                //添加默认测试人员中奖纪录
                var DefaultWinPrizes = probabilityGamePrizesList.Where(x => x.Type != PrizeType.谢谢参与).FirstOrDefault();

                // The default record uses the first non-谢谢参与 prize in request order; validation
                // above already guarantees one exists, so this check only guards the null case.
                if (DefaultWinPrizes != null)
                {
                    var userMobiles = new List<string>()
                    {
                        "13800000001",
                        "13800000002",
                    };

                    // Only users whose PhoneNumber matches one of the hardcoded mobiles get a
                    // record; if none exist, this step is skipped silently.
                    var userList = await usersRepository
                        .GetListAsync(x => userMobiles.Contains(x.PhoneNumber)).ConfigureAwait(false);
                    
                    if (userList.Count > 0)
                    {
                        var records = new List<ProbabilityGameRecords>();

                        // Users are deduplicated by phone number, so if several accounts share a
                        // number, only the first one returned gets a record.
                        var users = userList.DistinctBy(x => x.PhoneNumber).ToList();
                        foreach (var user in users)
                        {
                            // Each record is marked as a win of the chosen prize, with receive
                            // status 待领取 and a local DateTime.Now timestamp, and carries the
                            // game's DeductionPointCount.
                            var probabilityGameRecord = await probabilityGameRecordsManager
                                .CreateAsync(probabilityGamesModel.SiteCode, probabilityGamesModel.Id, user.Id, user.Name,
                                    probabilityGamesModel.DeductionPointCount, DefaultWinPrizes.PointCount,
                                    DefaultWinPrizes.Capital, true, DefaultWinPrizes.Id, DefaultWinPrizes.Name, "默认中奖记录",
                                    DefaultWinPrizes.RelateId, DefaultWinPrizes.RelatedName, DefaultWinPrizes.Type,
                                    PrizeReceiveStatus.待领取, DateTime.Now).ConfigureAwait(false);

                            records.Add(probabilityGameRecord);
                        }
                
                        // Records are inserted in one batch inside the same unit of work as the
                        // game and its prizes.
                        await probabilityGameRecordsRepository.InsertManyAsync(records).ConfigureAwait(false);
                    }
                }
            }

            // Result is true only when the game was inserted with a non-empty id; reaching this
            // line means all validation passed.
            response = new CreateProbabilityGamesResponseDto() { Result = result?.Id != Guid.Empty };
        }
        catch (Exception e)
        {
            logger.LogError(e, $"添加抽奖活动异常！");
            // Rolling back the current unit of work discards the game, prizes and records already
            // inserted in this call; when there is no unit of work, a completed task is awaited
            // instead.
            await (CurrentUnitOfWork?.RollbackAsync() ?? Task.CompletedTask).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// 修改未开始的抽奖活动
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>  
    [UnitOfWork]
    public async Task<UpdateProbabilityGamesResponseDto> UpdateProbabilityGamesAsync(Guid id,
        UpdateProbabilityGamesRequestDto input)
    {
        // Same validation-first pattern as create: every rejection returns this response with
        // Result unset.
        var response = new UpdateProbabilityGamesResponseDto();

        try
        {
            // Only enabled games can be edited; a revoked game is not found and the call returns
            // early.
            var list = await probabilityGamesRepository.GetListAsync(x => x.Id == id && x.Status == Status.启用)
                .ConfigureAwait(false);
            var probabilityGamesModel = list.FirstOrDefault();
            if (probabilityGamesModel == null)
            {
                return response;
            }

            // Editing is limited to games that have not started: a game running now, with start
            // and end both inclusive, is rejected here, and one whose start and end are both in
            // the past is rejected by the next check.
            if (probabilityGamesModel.StartDate <= DateTime.Now && probabilityGamesModel.EndDate >= DateTime.Now)

            {
                return response;
            }

            if (probabilityGamesModel.StartDate < DateTime.Now && probabilityGamesModel.EndDate < DateTime.Now)

            {
                return response;
            }

            // The prize and limit rules below repeat those of CreateProbabilityGamesAsync,
            // including the exact Rate total of 100; no site lookup is made here.
            if (input.ProbabilityGamePrizes.Count == 0)
            {
                return response;
            }

            if (input.TotalJoinLimitTime == 0 && input.JoinLimitTime == 0)
            {
                return response;
            }

            var NotWinPrizes = input.ProbabilityGamePrizes
                .Where(x => x.Type == PrizeType.谢谢参与).ToList();

            if (NotWinPrizes.Count == 0)
            {
                return response;
            }

            var WinPrizes = input.ProbabilityGamePrizes
                .Where(x => x.Type != PrizeType.谢谢参与).ToList();

            if (WinPrizes.Count == 0)
            {
                return response;
            }

            if (input.ProbabilityGamePrizes.Sum(x => x.Rate) != 100)
            {
                return response;
            }

            // The manager updates the loaded entity in place, and the repository then persists it;
            // SiteCode and Status are not passed, so the edit cannot move or re-enable the game
            // through this call.
            await probabilityGamesManager.UpdateAsync(probabilityGamesModel, input.Name, input.Code, input.Type,
                input.DeductionPointCount, input.Synopsis, input.StartDate, input.EndDate,
                input.JoinType, 1, input.JoinLimitTime,
                input.TotalJoinLimitTime, JsonConvert.SerializeObject(input.Config), input.WinCount, input.Rules,
                input.ShareTitle, input.ShareDescription, input.ThumbImg
            ).ConfigureAwait(false);
            await probabilityGamesRepository.UpdateAsync(probabilityGamesModel).ConfigureAwait(false);

            // Prizes are replaced, not merged: all existing rows for the game are deleted,
            // together with their ids, and rebuilt from the request.
            var oldProbabilityGamePrizes = await probabilityGamePrizesRepository
                .GetListAsync(x => x.GameId == probabilityGamesModel.Id).ConfigureAwait(false);
            if (oldProbabilityGamePrizes.Count > 0)
                await probabilityGamePrizesRepository.DeleteManyAsync(oldProbabilityGamePrizes).ConfigureAwait(false);

            var probabilityGamePrizesList = new List<ProbabilityGamePrizes>();
            foreach (var item in input.ProbabilityGamePrizes)
            {
                // New prize rows take SiteCode and Id from the stored game rather than from the
                // request.
                var probabilityGamePrizes = await probabilityGamePrizesManager.CreateAsync(probabilityGamesModel.SiteCode, probabilityGamesModel.Id,item.Name, item.Thumb, item.Type, item.RelateId,
                        item.RelatedName, item.PointCount, item.Capital, item.Count, 0, item.Count, item.Rate, 0)
                    .ConfigureAwait(false);
                probabilityGamePrizesList.Add(probabilityGamePrizes);
            }

            await probabilityGamePrizesRepository.InsertManyAsync(probabilityGamePrizesList).ConfigureAwait(false);

            //清空活动中奖记录
            var oldRecords = await probabilityGameRecordsRepository
                .GetListAsync(x => x.GameId == probabilityGamesModel.Id).ConfigureAwait(false);
            // Every existing record for the game is deleted, including the defaults seeded at
            // creation, before new defaults are written; without this, the matched users would
            // gain another record on each edit, pointing at deleted prize rows.
            if (oldRecords.Count > 0)
                await  probabilityGameRecordsRepository.DeleteManyAsync(oldRecords).ConfigureAwait(false);

            //添加默认测试人员中奖纪录
            var DefaultWinPrizes = probabilityGamePrizesList.Where(x => x.Type != PrizeType.谢谢参与).FirstOrDefault();

            // Same seeding as in create, but pointed at the rebuilt prize rows, so each record's
            // prize id matches a row that now exists.
            if (DefaultWinPrizes != null)
            {
                var userMobiles = new List<string>()
                {
                    "13800000001",
                    "13800000002",
                };

                var userList = await usersRepository
                    .GetListAsync(x => userMobiles.Contains(x.PhoneNumber)).ConfigureAwait(false);
                
                if (userList.Count > 0)
                {
                    var records = new List<ProbabilityGameRecords>();
                    var users = userList.DistinctBy(x => x.PhoneNumber).ToList();

                    foreach (var user in users)
                    {
                        var probabilityGameRecord = await probabilityGameRecordsManager
                            .CreateAsync(probabilityGamesModel.SiteCode, probabilityGamesModel.Id, user.Id, user.Name,
                                probabilityGamesModel.DeductionPointCount, DefaultWinPrizes.PointCount,
                                DefaultWinPrizes.Capital, true, DefaultWinPrizes.Id, DefaultWinPrizes.Name, "默认中奖记录",
                                DefaultWinPrizes.RelateId, DefaultWinPrizes.RelatedName, DefaultWinPrizes.Type,
                                PrizeReceiveStatus.待领取, DateTime.Now).ConfigureAwait(false);

                        records.Add(probabilityGameRecord);
                    }
                
                    await probabilityGameRecordsRepository.InsertManyAsync(records).ConfigureAwait(false);
                }
            }

            // Result is set to true once every step has run; unlike create, there is no id check.
            response = new UpdateProbabilityGamesResponseDto() { Result = true };
        }
        catch (Exception e)
        {
            logger.LogError(e, $"修改未开始的抽奖活动异常！");
            // Rolling back the current unit of work covers the deletes as well as the inserts made
            // in this call.
            await (CurrentUnitOfWork?.RollbackAsync() ?? Task.CompletedTask).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// 分页获取抽奖活动列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>  
    [UnitOfWork]
    public async Task<PagedResultDto<GetProbabilityGamesPageResponseDto>> GetProbabilityGamesPageAsync(GetProbabilityGamesPageRequestDto input)
    {
        // An unknown site or any exception yields this empty page.
        var response = new PagedResultDto<GetProbabilityGamesPageResponseDto>();

        try
        {
            var site = await sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }

            // PageSize and the request's GetSkipCount result are turned into ABP paging input for
            // PageBy.
            var requestDto = new PagedAndSortedResultRequestDto { MaxResultCount = input.PageSize, SkipCount = input.GetSkipCount() };

            var query = await probabilityGamesRepository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.SiteCode == input.SiteCode);
            // The keyword and type filters apply only when supplied; the keyword is a substring
            // match on Name.
            query = query.WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword)).WhereIf(input.Type.HasValue, x => x.Type == input.Type);
            // The state filter uses the same rules as the per-row classification below: 进行中
            // includes both boundaries, 未开始 needs a start after now, 已结束 needs an end before now,
            // and 已撤销 ignores dates.
            if (input.ProbabilityGamesType.HasValue)
            {
                var probabilityGamesType = input.ProbabilityGamesType;
                switch (probabilityGamesType)
                {
                    case ProbabilityGamesType.进行中:
                        query = query.Where(x => x.StartDate <= DateTime.Now && x.EndDate >= DateTime.Now && x.Status == Status.启用);
                        break;
                    case ProbabilityGamesType.未开始:
                        query = query.Where(x => x.StartDate > DateTime.Now && x.EndDate > DateTime.Now && x.Status == Status.启用);
                        break;
                    case ProbabilityGamesType.已结束:
                        query = query.Where(x => x.StartDate < DateTime.Now && x.EndDate < DateTime.Now && x.Status == Status.启用);
                        break;
                    case ProbabilityGamesType.已撤销:
                        query = query.Where(x => x.Status == Status.撤销);
                        break;
                }
            }

            // The total is counted after all filters but before paging, so TotalCount is the
            // number of matching games, not the page size.
            var count = query.Count();
            // Newest games come first; the query runs here, and the page is mapped to DTOs in
            // memory.
            var probabilityGames = query.OrderByDescending(x => x.CreationTime).PageBy(requestDto).ToList();
            var list = probabilityGames.Select(x =>
            {
                var probabilityGamesDto = ObjectMapper.Map<ProbabilityGames, GetProbabilityGamesPageResponseDto>(x);
                return probabilityGamesDto;
            }).ToList();

            if (list.Count > 0)
            {
                var ProbabilityGameIds = list.Select(x => x.Id).ToList();
                // Records for all games on the page are loaded in one query and split per game in
                // memory, instead of one query per game.
                var probabilityGameRecordsList = await probabilityGameRecordsRepository.GetListAsync(x => ProbabilityGameIds.Contains(x.GameId)).ConfigureAwait(false);
                list.ForEach(x =>
                {
                    // State is derived per row with the same rules as the filter; a row matching
                    // no branch keeps whatever ProbabilityGamesType the mapper gave it.
                    if (x.StartDate <= DateTime.Now && x.EndDate >= DateTime.Now && x.Status == Status.启用) x.ProbabilityGamesType = ProbabilityGamesType.进行中;
                    else if (x.StartDate > DateTime.Now && x.EndDate > DateTime.Now && x.Status == Status.启用) x.ProbabilityGamesType = ProbabilityGamesType.未开始;
                    else if (x.StartDate < DateTime.Now && x.EndDate < DateTime.Now && x.Status == Status.启用) x.ProbabilityGamesType = ProbabilityGamesType.已结束;
                    else if (x.Status == Status.撤销) x.ProbabilityGamesType = ProbabilityGamesType.已撤销;
                    // TotalJoinUser counts distinct user ids among the game's records: user A with
                    // three records and user B with one give 2. Seeded default records are counted
                    // too.
                    x.TotalJoinUser = probabilityGameRecordsList.Where(o => o.GameId == x.Id).Select(a => a.UserId).Distinct().ToList().Count; 
                    // TotalWinUser counts winning records, not distinct users: if A won twice and
                    // B once, the value is 3.
                    x.TotalWinUser = probabilityGameRecordsList.Where(o => o.GameId == x.Id && o.IsWin).ToList().Count;
                });
            }

            response = new PagedResultDto<GetProbabilityGamesPageResponseDto>()
            {
                Items = list,
                TotalCount = count,
            };
        }
        catch (Exception e)
        {
            // Read methods only log here; there is no rollback because nothing was written.
            logger.LogError(e, $"分页获取抽奖活动列表异常！");
        }

        return response;
    }

    /// <summary>
    /// 获取抽奖活动详情
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns> 
    [UnitOfWork]
    public async Task<GetProbabilityGamesResponseDto> GetProbabilityGamesAsync(Guid id)
    {
        // A missing game or any exception returns this empty DTO.
        var response = new GetProbabilityGamesResponseDto();

        try
        {
            // There is no status or date filter, so revoked and ended games are returned as well.
            var list = await probabilityGamesRepository.GetListAsync(x => x.Id == id)
                .ConfigureAwait(false);
            var probabilityGamesModel = list.FirstOrDefault();
            if (probabilityGamesModel == null)
            {
                return response;
            }

            var probabilityGamesDto = new GetProbabilityGamesResponseDto();
            // Scalar fields are copied by JsonHelper.CopyProperties; Config and the prize list are
            // filled separately below because they need conversion.
            JsonHelper.CopyProperties(probabilityGamesModel, probabilityGamesDto);

            // A null or empty stored Config leaves the DTO's Config unchanged instead of
            // deserializing.
            if (!string.IsNullOrEmpty(probabilityGamesModel.Config))
                probabilityGamesDto.Config =
                    JsonConvert.DeserializeObject<ProbabilityGamesConfigDto>(probabilityGamesModel.Config);

            // Prizes are mapped only when any exist; otherwise the DTO's prize list stays as
            // constructed.
            var probabilityGamePrizes = await probabilityGamePrizesRepository
                .GetListAsync(x => x.GameId == probabilityGamesModel.Id).ConfigureAwait(false);
            if (probabilityGamePrizes.Count > 0)
                probabilityGamesDto.ProbabilityGamePrizes
                    = ObjectMapper.Map<List<ProbabilityGamePrizes>, List<GamePrizesDto>>(probabilityGamePrizes);

            response = probabilityGamesDto;
        }
        catch (Exception e)
        {
            logger.LogError(e, $"获取抽奖活动详情异常！");
        }

        return response;
    }

    /// <summary>
    /// 撤销抽奖活动
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns> 
    [UnitOfWork]
    public async Task<UpdateProbabilityGamesStatusResponseDto> UpdateProbabilityGamesStatusAsync(Guid id)
    {
        // Result stays unset when the game does not qualify or an exception occurs.
        var response = new UpdateProbabilityGamesStatusResponseDto();

        try
        {
            // Only a game that is enabled and running right now, with start and end inclusive, can
            // be revoked; not-started, ended or already revoked games are not found, and the call
            // returns without change.
            var list = await probabilityGamesRepository.GetListAsync(x =>
                x.Id == id && x.StartDate <= DateTime.Now && x.EndDate >= DateTime.Now && x.Status == Status.启用)
                .ConfigureAwait(false);
            var probabilityGamesModel = list.FirstOrDefault();
            if (probabilityGamesModel == null)
            {
                return response;
            }

            // After the status becomes 撤销 and is persisted, the page query lists the game under
            // 已撤销, and UpdateProbabilityGamesAsync no longer loads it.
            await probabilityGamesManager.UpdateStatusAsync(probabilityGamesModel, Status.撤销)
                .ConfigureAwait(false);
            await probabilityGamesRepository.UpdateAsync(probabilityGamesModel).ConfigureAwait(false);

            response = new UpdateProbabilityGamesStatusResponseDto() { Result = true };
        }
        catch (Exception e)
        {
            logger.LogError(e, $"抽奖活动撤销异常！");
        }

        return response;
    }


    /// <summary>
    /// 获取抽奖活动奖品列表
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [UnitOfWork]
    public async Task<List<GamePrizesDto>> GetProbabilityGamePrizesAsync(Guid id)
    {
        // An empty list is returned when the game is missing, has no prizes, or an exception
        // occurs.
        var response = new List<GamePrizesDto>();

        try
        {
            // The game is loaded first only to confirm it exists; its prizes are then fetched by
            // its id.
            var list = await probabilityGamesRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false);
            var probabilityGamesModel = list.FirstOrDefault();
            if (probabilityGamesModel == null)
            {
                return response;
            }

            var probabilityGamePrizes = await probabilityGamePrizesRepository
                .GetListAsync(x => x.GameId == probabilityGamesModel.Id).ConfigureAwait(false);
            if (probabilityGamePrizes.Count > 0)
                response
                    = ObjectMapper.Map<List<ProbabilityGamePrizes>, List<GamePrizesDto>>(probabilityGamePrizes);
        }
        catch (Exception e)
        {
            logger.LogError(e, $"获取抽奖活动奖品列表异常！");
        }

        return response;
    }


    /// <summary>
    /// 分页获取抽奖活动中奖列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>  
    [UnitOfWork]
    public async Task<PagedResultDto<GetProbabilityGameRecordsPageResponseDto>> GetProbabilityGameRecordsPageAsync(
        GetProbabilityGameRecordsPageRequestDto input)
    {
        var response = new PagedResultDto<GetProbabilityGameRecordsPageResponseDto>();

        try
        {
            // The site code only gates the call; the records query below filters by game id, not
            // by site.
            var site = await sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }

            var requestDto = new PagedAndSortedResultRequestDto
                { MaxResultCount = input.PageSize, SkipCount = input.GetSkipCount() };

            var query = await probabilityGameRecordsRepository.GetQueryableAsync().ConfigureAwait(false);
            // The date range applies only when both StartTime and EndTime are set, inclusive at
            // both ends, so a single bound is ignored; the prize filter matches PrizeId exactly.
            query = query.WhereIf(input is { StartTime: not null, EndTime: not null }, x => x.CreateDate >= input.StartTime && x.CreateDate <= input.EndTime).WhereIf(input.ProbabilityGamePrizesId.HasValue, x => x.PrizeId == input.ProbabilityGamePrizesId);
            // The IsWin enum is mapped onto the boolean column; without a value, wins and losses
            // are both returned.
            if (input.IsWin.HasValue)
            {
                var isWin = input.IsWin;
                switch (isWin)
                {
                    case IsWin.否:
                        query = query.Where(x => x.IsWin == false);
                        break;
                    case IsWin.是:
                        query = query.Where(x => x.IsWin == true);
                        break;
                }
            }

            // The game id filter is always applied, so only records of input.ProbabilityGameId are
            // ever returned.
            query = query.Where(x => x.GameId == input.ProbabilityGameId);

            // Counted after the filters and before paging, so TotalCount covers all matching
            // records.
            var count = query.Count();

            // Newest records come first; paging runs in the query, and mapping runs in memory.
            var list = query.OrderByDescending(x => x.CreateDate).PageBy(requestDto).ToList().Select(x =>
            {
                var productActivityDto = ObjectMapper.Map<ProbabilityGameRecords, GetProbabilityGameRecordsPageResponseDto>(x);
                return productActivityDto;
            }).ToList();

            if (list.Count > 0)
            {
                // Users for the whole page are fetched in one query to fill in mobile numbers.
                var userIds = list.Select(x => x.UserId).ToList();
                var users = await usersRepository.GetListAsync(x => userIds.Contains(x.Id)).ConfigureAwait(false);

                list.ForEach(x =>
                {
                    // A record whose user is not found gets a null UserMobile rather than raising
                    // an error.
                    x.UserMobile = users.Where(u => u.Id == x.UserId).FirstOrDefault()?.PhoneNumber;
                });
            }

            response = new PagedResultDto<GetProbabilityGameRecordsPageResponseDto>()
            {
                Items = list,
                TotalCount = count,
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, $"分页获取抽奖活动中奖列表异常！");
        }

        return response;
    }
}
