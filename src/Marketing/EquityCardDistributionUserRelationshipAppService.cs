/*
 * Serves the signed-in user's views of an equity-card invite network, and records a new invite
 * link when a user signs up through an invite code. Most queries are keyed on CurrentUser.Id. Each
 * one builds IQueryable chains from the repositories, runs the paged chain with ToList, and counts
 * a twin chain without paging for the total. The level-detail method reads level rows ordered by
 * Sort and deserializes each level's JSON Config. From it, the method derives how many invites are
 * still needed and the income one more invite would bring, as card price times the layer-1
 * commission percent. All methods share the injected repositories only, and each logs and rethrows
 * any exception.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Marketing.Config;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 权益卡分销用户关系API
    /// </summary>
    [Authorize]
    public class EquityCardDistributionUserRelationshipAppService : ApplicationService, IEquityCardDistributionUserRelationshipAppService
    {
        /// <summary>
        /// Invite rows (user, inviter, layer, site code, status): read by most queries here and
        /// written only by CreateAsync.
        /// </summary>
        private readonly IEquityCardDistributionUserRelationshipRepository _equityCardDistributionUserRelationshipRepository;
        /// <summary>
        /// Builds the relationship rows that CreateAsync persists, from a site code, a user id and
        /// an inviter code.
        /// </summary>
        private readonly EquityCardDistributionUserRelationshipManager _equityCardDistributionUserRelationshipManager;
        /// <summary>
        /// Per-user, per-card statistics such as TotalInvitedCount, used by the progress query, the
        /// statistics page and the level detail.
        /// </summary>
        private readonly IEquityCardUserStatisticsInfoRepository _equityCardUserStatisticsInfoRepository;
        /// <summary>
        /// Per-record breakdown of commission, invited bonus and level bonus, read only by the
        /// friend-record page.
        /// </summary>
        private readonly IEquityCardRecordStatisticsInfoRepository _equityCardRecordStatisticsInfoRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IEquityCardsRepository _equityCardsRepository;
        private readonly IEquityCardRecordsRepository _equityCardRecordsRepository;
        /// <summary>
        /// Level definitions: Sort gives their rank, and Config holds JSON with the commission
        /// layers, bonus and invite condition.
        /// </summary>
        private readonly IEquityCardDistributionLevelsRepository _equityCardDistributionLevelsRepository;
        /// <summary>
        /// Links a user to the distribution level they currently hold; a user with no row is
        /// treated as the lowest level.
        /// </summary>
        private readonly IEquityCardDistributionUserLevelsRepository _equityCardDistributionUserLevelsRepository;
        /// <summary>
        /// Each method's catch block writes here before rethrowing.
        /// </summary>
        private readonly ILogger<EquityCardDistributionUserRelationshipAppService> _logger;
        private readonly IEquityCardDistributionUserCodesAppService _equityCardDistributionUserCodesAppService;
        /// <summary>
        /// Extra user data; only AvatarUrl is read, through left joins, so a user without a row
        /// still appears.
        /// </summary>
        private readonly IUserExtendsRepository _userExtendsRepository;

        #region 构造函数

        /// <summary>
        /// All collaborators arrive through dependency injection; no method depends on another
        /// having been called first.
        /// </summary>
        public EquityCardDistributionUserRelationshipAppService(
            IEquityCardDistributionUserRelationshipRepository equityCardDistributionUserRelationshipRepository, 
            EquityCardDistributionUserRelationshipManager equityCardDistributionUserRelationshipManager, 
            IEquityCardUserStatisticsInfoRepository equityCardUserStatisticsInfoRepository, 
            IEquityCardRecordStatisticsInfoRepository equityCardRecordStatisticsInfoRepository, 
            IUsersRepository usersRepository, 
            IEquityCardsRepository equityCardsRepository,
            IEquityCardRecordsRepository equityCardRecordsRepository,
            IEquityCardDistributionLevelsRepository equityCardDistributionLevelsRepository,
            IEquityCardDistributionUserLevelsRepository equityCardDistributionUserLevelsRepository,
            ILogger<EquityCardDistributionUserRelationshipAppService> logger,
            IEquityCardDistributionUserCodesAppService equityCardDistributionUserCodesAppService,
            IUserExtendsRepository userExtendsRepository)
        {
            _equityCardDistributionUserRelationshipRepository = equityCardDistributionUserRelationshipRepository;
            _equityCardDistributionUserRelationshipManager = equityCardDistributionUserRelationshipManager;
            _equityCardUserStatisticsInfoRepository = equityCardUserStatisticsInfoRepository;
            _equityCardRecordStatisticsInfoRepository = equityCardRecordStatisticsInfoRepository;
            _usersRepository = usersRepository;
            _equityCardsRepository = equityCardsRepository;
            _equityCardRecordsRepository = equityCardRecordsRepository;
            _equityCardDistributionLevelsRepository = equityCardDistributionLevelsRepository;
            _equityCardDistributionUserLevelsRepository = equityCardDistributionUserLevelsRepository;
            _logger = logger;
            _equityCardDistributionUserCodesAppService = equityCardDistributionUserCodesAppService;
            _userExtendsRepository = userExtendsRepository;
        }

        #endregion

        #region 查询

        /// <summary>
        /// 分页获取当前用户下级邀请关系列表
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<DistributionUserRelationshipPageResponseDto>> GetPageAsync(DistributionUserRelationshipPageRequestDto input)
        {
            var response = new PagedResultDto<DistributionUserRelationshipPageResponseDto>();
            try
            {
                // Paging input: SkipCount comes from input.GetSkipCount() and MaxResultCount from
                // PageSize, and PageBy applies them as Skip then Take on the query.
                var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
                pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
                pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

                var equityCardDistributionUserRelationShipQueryable = await _equityCardDistributionUserRelationshipRepository.GetQueryableAsync();
                // Matches any row where the current user is the inviter on the requested site,
                // whatever its Layer. The query stays deferred until ToList below.
                var userRelationshipPageResponseDtoQueryable = equityCardDistributionUserRelationShipQueryable
                    .Where(relationship => relationship.InviterId == CurrentUser.Id && relationship.SiteCode == input.SiteCode)
                    .Select(relationship => new
                    {
                        relationship
                    })
                .PageBy(pagedAndSortedResultRequestDto)
                .Select(x => new DistributionUserRelationshipPageResponseDto
                {
                    Id = x.relationship.Id,
                    UserId = x.relationship.UserId,
                    UserName = x.relationship.UserName,
                    InviterId = x.relationship.InviterId,
                    InviterName = x.relationship.InviterName,
                    Layer = x.relationship.Layer,
                    CreateDate = x.relationship.CreateDate
                });

                // Repeats the same filter without paging, so TotalCount covers every match. The
                // two Where clauses must stay identical, or the total will disagree with the
                // pages.
                var count = equityCardDistributionUserRelationShipQueryable
                    .Where(relationship => relationship.InviterId == CurrentUser.Id && relationship.SiteCode == input.SiteCode)
                    .Select(relationship => new
                    {
                        relationship
                    }).Count();

                // Only here does the paged query run against the database.
                var userRelationshipsDtoList = userRelationshipPageResponseDtoQueryable.ToList();

                // Combines the full-match total with the rows of the current page.
                response = new PagedResultDto<DistributionUserRelationshipPageResponseDto>(count, userRelationshipsDtoList);
                equityCardDistributionUserRelationShipQueryable = null;
                userRelationshipPageResponseDtoQueryable = null;
                userRelationshipsDtoList = null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "分页获取当前用户下级邀请关系列表");
                // A bare throw keeps the original stack trace after logging, so the unit of work
                // and the caller still see the failure.
                throw;
            }

            return response;
        }

       

        /// <summary>
        /// 获取我的邀请进度
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardUserStatisticsInfoDto> SelectAsync(Guid equityCardId)
        {
            EquityCardUserStatisticsInfoDto response = new();
            try
            {
               // One statistics row per card and user is looked up; no row gives null.
               var  equityCardRecordStatistics = await _equityCardUserStatisticsInfoRepository.FindAsync(x => x.EquityCardId == equityCardId && x.UserId == CurrentUser.Id);

               // With no statistics yet, the caller gets an empty DTO instead of null.
               if (equityCardRecordStatistics == null)
               {
                    response = new EquityCardUserStatisticsInfoDto();
                    return response;
               }

                // The object mapper copies the entity's fields onto the DTO.
                response = ObjectMapper.Map<EquityCardUserStatisticsInfo, EquityCardUserStatisticsInfoDto>(equityCardRecordStatistics);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取我的邀请进度异常");
                throw;
            }

            return response;
        }

        /// <summary>
        /// 分页获取我邀请好友的统计信息
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<EquityCardUserStatisticsInfoPageResponseDto>> GetPageAsync(EquityCardUserStatisticsInfoPageRequestDto input)
        {
            var response = new PagedResultDto<EquityCardUserStatisticsInfoPageResponseDto>();
            try
            {
                var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
                pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
                pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

                // Ids of every user the current user has invited. No site or card filter applies,
                // and the query stays unexecuted, so Contains below is composed into the same
                // query.
                var invitedUserIdQueryable = (await _equityCardDistributionUserRelationshipRepository.GetQueryableAsync())
                    .Where(r => r.InviterId == CurrentUser.Id)
                    .Select(r => r.UserId);
                // Statistics rows of those invitees, newest first; rows for every card are
                // included.
                var equityCardUserStatisticsInfoQueryable = (await _equityCardUserStatisticsInfoRepository.GetQueryableAsync())
                    .Where(x => invitedUserIdQueryable.Contains(x.UserId))
                    .OrderByDescending(x => x.CreateDate);

                var identityUserQueryable = await _usersRepository.GetQueryableAsync();
                var userExtendQueryable = await _userExtendsRepository.GetQueryableAsync();

                // The inner join to users drops statistics whose user row is missing. The
                // GroupJoin with FirstOrDefault ?? new UserExtends() acts as a left join, so a
                // user without an extension row still appears, with a fresh object's AvatarUrl.
                // Example: three invitees, one of them with no user row, give two results.
                var EquityCardUserStatisticsInfoPageResponseDtoQueryable =  equityCardUserStatisticsInfoQueryable
                .Join(identityUserQueryable,
                     relationship => relationship.UserId,
                     user => user.Id,
                     (relationship, user) => new
                     {
                         relationship,
                         user
                     })
                .GroupJoin(userExtendQueryable,
                            temp => temp.user.Id,
                            userExtend => userExtend.UserId,
                            (temp,userExtend) => new 
                            {
                                 relationship = temp.relationship,
                                 user = temp.user,
                                 userExtend = userExtend.FirstOrDefault() ?? new UserExtends()
                            })
                .PageBy(pagedAndSortedResultRequestDto)
                .Select(x => new EquityCardUserStatisticsInfoPageResponseDto
                {
                    Id = x.relationship.Id,
                    UserId = x.relationship.UserId,
                    UserPhone = x.relationship.UserPhone,
                    UserName = x.relationship.UserName,
                    AvatarUrl = x.userExtend.AvatarUrl
                });

                // Same join chain without PageBy, used only for the total. Any change to the paged
                // chain must be mirrored here.
                var fullRecords = equityCardUserStatisticsInfoQueryable
                .Join(identityUserQueryable,
                     relationship => relationship.UserId,
                     user => user.Id,
                     (relationship, user) => new
                     {
                         relationship,
                         user
                     })
                .GroupJoin(userExtendQueryable,
                            temp => temp.user.Id,
                            userExtend => userExtend.UserId,
                            (temp, userExtend) => new
                            {
                                relationship = temp.relationship,
                                user = temp.user,
                                userExtend = userExtend.FirstOrDefault() ?? new UserExtends()
                            })
                .Select(x => new EquityCardUserStatisticsInfoPageResponseDto
                {
                    Id = x.relationship.Id,
                    UserId = x.relationship.UserId,
                    UserPhone = x.relationship.UserPhone,
                    UserName = x.relationship.UserName,
                    AvatarUrl = x.userExtend.AvatarUrl
                } );
                var records = EquityCardUserStatisticsInfoPageResponseDtoQueryable.ToList();
                // Runs as a separate count query over the unpaged chain.
                var count = fullRecords.Count();

                response = new PagedResultDto<EquityCardUserStatisticsInfoPageResponseDto>(count, records);
                equityCardUserStatisticsInfoQueryable = null;
                identityUserQueryable = null;
                userExtendQueryable = null;
                EquityCardUserStatisticsInfoPageResponseDtoQueryable = null;
                records = null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "分页获取我邀请好友的统计信息异常");
                throw;
            }

            return response;
        }

        /// <summary>
        /// 分页获取我的好友的邀请记录
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<PagedResultDto<EquityCardDistributionUserRelationshipDetailPageResponseDto>> SelectAsync(EquityCardDistributionUserRelationshipDetailRequestDto input)
        {
            var response = new PagedResultDto<EquityCardDistributionUserRelationshipDetailPageResponseDto>();
            try
            {
                var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
                pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
                pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

                // Every relationship row where the current user is the inviter, newest first,
                // across all sites.
                var equityCardDistributionUserRelationshipQueryable = (await _equityCardDistributionUserRelationshipRepository.GetQueryableAsync())
                    .Where(x => x.InviterId == CurrentUser.Id)
                    .OrderByDescending(x => x.CreateDate);

                var identityUserQueryable = await _usersRepository.GetQueryableAsync();
                var userExtendQueryable = await _userExtendsRepository.GetQueryableAsync();

                // Same inner-join and left-join shape as the statistics page: rows whose user is
                // missing are dropped, and avatars are optional.
                var EquityCardDistributionUserRelationshipDetailPageResponseDtoQueryable = equityCardDistributionUserRelationshipQueryable
                .Join(identityUserQueryable,
                     relationship => relationship.UserId,
                     user => user.Id,
                     (relationship, user) => new
                     {
                         relationship,
                         user
                     })
                .GroupJoin(userExtendQueryable,
                            temp => temp.user.Id,
                            userExtend => userExtend.UserId,
                            (temp,userExtend) => new 
                            {
                                 relationship = temp.relationship,
                                 user = temp.user,
                                 userExtend = userExtend.FirstOrDefault() ?? new UserExtends()
                            })
                .PageBy(pagedAndSortedResultRequestDto)
                .Select(x => new EquityCardDistributionUserRelationshipDetailPageResponseDto
                {
                    Id = x.relationship.Id,
                    UserId = x.relationship.UserId,
                    UserPhone = x.relationship.UserPhone,
                    UserName = x.relationship.UserName,
                    AvatarUrl = x.userExtend.AvatarUrl
                });

                // Unpaged twin of the chain above, for the total count. Keep the two in step.
                var fullRecords = equityCardDistributionUserRelationshipQueryable
                .Join(identityUserQueryable,
                     relationship => relationship.UserId,
                     user => user.Id,
                     (relationship, user) => new
                     {
                         relationship,
                         user
                     })
                .GroupJoin(userExtendQueryable,
                            temp => temp.user.Id,
                            userExtend => userExtend.UserId,
                            (temp, userExtend) => new
                            {
                                relationship = temp.relationship,
                                user = temp.user,
                                userExtend = userExtend.FirstOrDefault() ?? new UserExtends()
                            })
                .Select(x => new EquityCardDistributionUserRelationshipDetailPageResponseDto
                {
                    Id = x.relationship.Id,
                    UserId = x.relationship.UserId,
                    UserPhone = x.relationship.UserPhone,
                    UserName = x.relationship.UserName,
                    AvatarUrl = x.userExtend.AvatarUrl
                });
                var records = EquityCardDistributionUserRelationshipDetailPageResponseDtoQueryable.ToList();
                // The count is taken over the joined chain, so relationships without a user row
                // are not counted.
                var count = fullRecords.Count();

                response = new PagedResultDto<EquityCardDistributionUserRelationshipDetailPageResponseDto>(count, records);
                equityCardDistributionUserRelationshipQueryable = null;
                identityUserQueryable = null;
                userExtendQueryable = null;
                EquityCardDistributionUserRelationshipDetailPageResponseDtoQueryable = null;
                records = null;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "分页获取我邀请好友的统计信息异常");
                throw;
            }

            return response;
        }

        /// <summary>
        /// 分页获取我的好友的邀请记录
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<PagedResultDto<EquityCardDistributionUserRelationshipFriendPageResponseDto>> SelectAsync(EquityCardDistributionUserRelationshipFriendRequestDto input)
        {
            var response = new PagedResultDto<EquityCardDistributionUserRelationshipFriendPageResponseDto>();
            try
            {
                var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
                pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
                pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

                // The inviter is taken from input.UserId rather than CurrentUser, so the records
                // belong to whichever user the request names, for one card.
                var equityCardRecordStatisticsInfoFueryable = (await _equityCardRecordStatisticsInfoRepository.GetQueryableAsync())
                    .Where(x => x.EquityCardId == input.EquityCardId)
                    .Where(x => x.InviterId == input.UserId)
                    ;
               // The card's name, image and price are read once and copied onto every row of the
               // page.
               var equityCards = await _equityCardsRepository.FindAsync(input.EquityCardId);
               var equityCardName = string.Empty;
               var equityCardImage = string.Empty;
               var equityCardPrice = 0.0M;
                var totalIncome = 0.0M;

                // An unknown card id returns an empty page with a total of 0.
                if (equityCards == null)
                {
                    response = new PagedResultDto<EquityCardDistributionUserRelationshipFriendPageResponseDto>();
                    return response;
                }

                equityCardName = equityCards.Name;
                equityCardImage = equityCards.BackGroundImage;
                equityCardPrice = equityCards.Price;

               // Purchase records for the same card, joined through the statistics row's RecordId.
               var recordsQueryable= (await _equityCardRecordsRepository.GetQueryableAsync())
                .Where(x => x.EquityCardId == input.EquityCardId);

                // A left join through GroupJoin, SelectMany and DefaultIfEmpty keeps statistics
                // rows that have no matching record. Rows are ordered by the record's CreateDate,
                // newest first.
                var queyable = equityCardRecordStatisticsInfoFueryable
                    .GroupJoin(recordsQueryable,
                     s => s.RecordId,
                     record => record.Id,
                     (s, record1) => new { relationshipRecord = s, record = record1 })
                    .SelectMany(t => t.record.DefaultIfEmpty(), (s, record) => new { relationshipRecord = s.relationshipRecord, record = record })
                    .OrderByDescending(s => s.record.CreateDate);

                // The sum covers all matching rows, not just the page, so InvitedTotalBonus is the
                // same overall total on every row. Example: invited bonuses of 5, 10 and 0 put 15
                // on each row.
                totalIncome = queyable.Sum(s => s.relationshipRecord.InvitedBonus);

                // PayMoney is the card's current price, not an amount stored on the record.
                var relationshipsQueryable = queyable
                .PageBy(pagedAndSortedResultRequestDto)
                .Select(x => new EquityCardDistributionUserRelationshipFriendPageResponseDto
                {
                    EquityCardId = x.relationshipRecord.EquityCardId,
                    EquityCardName = equityCardName,
                    EquityCardImg = equityCardImage,
                    PayMoney = equityCardPrice,
                    Commission = x.relationshipRecord.Commission,
                    InvitedBonus = x.relationshipRecord.InvitedBonus,
                    LevelBonus = x.relationshipRecord.LevelBonus,
                    CreateDate = x.record.CreateDate,
                    InvitedTotalBonus = totalIncome
                });


                var records = relationshipsQueryable.ToList();
                // The total runs as its own query over the unpaged, joined chain.
                var count = queyable.Count();

                response = new PagedResultDto<EquityCardDistributionUserRelationshipFriendPageResponseDto>(count, records);
                equityCardRecordStatisticsInfoFueryable = null;
                recordsQueryable = null;
                queyable = null;
                relationshipsQueryable = null;
                records = null;
                
            }
            catch (Exception e)
            {
                _logger.LogError(e, "分页获取我的好友的邀请记录异常");
                throw;
            }

            return response;
        }

        /// <summary>
        /// 获取我的当前等级及更高等级详情
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<EquityCardUserLevelDetailInfoDto> SelectLevelDetailAsync(Guid equityCardId)
        {
            var response = new EquityCardUserLevelDetailInfoDto();

            try
            {
                // The result lists the user's current level first, followed by every higher level
                // in ascending Sort.
                var equityCardUserLevelDetailList = new List<EquityCardUserLevelDetailDto>();
                var myDetail = new EquityCardUserLevelDetailDto();

                // Every income figure below is based on the price of the card named by
                // equityCardId (0 for an unknown card). For example, a 10 percent layer-1
                // commission on a card of 199 gives 199 * 10 / 100 = 19.90.
                decimal equityCardPrice = (await _equityCardsRepository.FindAsync(equityCardId))?.Price ?? 0;

                var userLevelQueryable = await _equityCardDistributionUserLevelsRepository.GetQueryableAsync();
                var levelQueryable = await _equityCardDistributionLevelsRepository.GetQueryableAsync();

                // Left join of user-level rows to levels, filtered to the current user. No
                // user-level row gives null, and a user-level pointing at a missing level gives a
                // null level.
                var queryable = userLevelQueryable
                    .GroupJoin(levelQueryable,
                     userLevel => userLevel.DistributionLevelId,
                     level => level.Id,
                     (userLevel, level1) => new { userLevel = userLevel, level = level1 })
                    .SelectMany(t => t.level.DefaultIfEmpty(), (userLevel, level) => new { userLevel = userLevel.userLevel, level = level })
                    .Where(x => x.userLevel.UserId == CurrentUser.Id)
                    .FirstOrDefault();


                var myLevel = queryable?.level;

                //查询所有权益卡等级
                var allLevel = levelQueryable.ToList();
                // These are the lowest and highest ranked levels. If no level rows exist, both are
                // null and reading myLevel.Config below throws, which the catch logs and rethrows.
                var baseLevelDetail = allLevel.MinBy(x => x.Sort);
                var targetLevelDetail = allLevel.MaxBy(x => x.Sort);

                #region 当前等级及更高等级
                //判断等级信息等级是否为空
                if (myLevel == null)
                {
                    // A user with no assigned level is treated as holding the lowest-Sort level.
                    myLevel = baseLevelDetail;
                }

                //获取等级详情
                var myLevelConfig = JsonHelper.Deserialize<DistributionLevelConfig>(myLevel!.Config);

                //推的是当前等级
                var oneCommission = myLevelConfig.CommissionConfigList
                    .FirstOrDefault(x => x.Layer == 1)?.Percent ?? decimal.Zero;

                //查询比下一个等级的信息
                var nextLevelDetail = allLevel
                    .FirstOrDefault(x => x.Sort == myLevel.Sort + 1);

                // The next level is the one whose Sort is exactly one higher, so a gap in Sort
                // values means none is found here. When none is found, bonus and commission stay 0
                // and this empty config is kept.
                var nextLevelConfig = new DistributionLevelConfig();

                var upGradeCommission = 0.0M;

                var upGradeBonus = 0.0M;

                if (nextLevelDetail != null)
                {
                    // The next level's bonus and layer-1 percent feed only the upgrade cases for
                    // LV.0, LV.3 and LV.4.
                    nextLevelConfig = JsonHelper.Deserialize<DistributionLevelConfig>(nextLevelDetail.Config);
                    upGradeBonus = nextLevelConfig.Bonus;
                    upGradeCommission = nextLevelConfig.CommissionConfigList
                        .FirstOrDefault(x => x.Layer == 1)?.Percent ?? decimal.Zero;
                }

                // Display fields are copied straight from the current level row.
                myDetail.DistributionLevelId = myLevel.Id;
                myDetail.DistributionLevelName = myLevel.Name;
                myDetail.DistributionLevelSynopsis = myLevel.Synopsis;
                myDetail.ICO = myLevel.ICO;
                myDetail.CardBackGroundColor = myLevel.CardBackGroundColor;
                myDetail.CardBackGroundImage = myLevel.CardBackGroundImage;

                //我当前邀请的人数
                var invitedCount = 0;

                //权益卡统计信息
                var recordStatisticsInfo = await _equityCardUserStatisticsInfoRepository.FindAsync(x => x.EquityCardId == equityCardId && x.UserId == CurrentUser.Id, true);

                // Without statistics for this card and user, the invite count stays 0.
                if (recordStatisticsInfo != null)
                {
                    invitedCount = recordStatisticsInfo.TotalInvitedCount;
                }

                myDetail.InvitedCount = invitedCount;


                //我当前等级需要邀请的人数
                var myLevelOfDistCunt = myLevelConfig.Condition.DistributionCount;

                // Invites still missing for the current level's own condition, floored at 0.
                // Example: a condition of 5 with 3 invites gives 2, and with 7 invites gives 0.
                var needThisCount = myLevelOfDistCunt - invitedCount;

                myDetail.NeedThisCount = needThisCount > 0 ? needThisCount : 0;
                //判断是否为最高等级
                if (myLevel.Id == targetLevelDetail.Id)
                {
                    //计算当前收益
                    var currInComeMoney = equityCardPrice * oneCommission / 100;
                    // At the top level there is no upgrade path, so the income is the current
                    // layer-1 rate. Example: a price of 199 at 12 percent gives 23.88.
                    myDetail.IsUpGrade = false;
                    myDetail.IsRandom = false;
                    myDetail.Money = Math.Round(currInComeMoney, 2);
                }
                else
                {
                    //判断是否还差升级
                    var myNextLevelOfDistCunt = nextLevelConfig.Condition.DistributionCount;
                    // Unlike NeedThisCount, this value is not floored. Example: a next-level
                    // condition of 10 with 12 invites gives -2.
                    myDetail.NeedCount = myNextLevelOfDistCunt - invitedCount;
                    // Checks whether one more invite would reach the next level. Example: with a
                    // next-level condition of 10, 8 invites give 9 < 10 and the current rate; 9
                    // invites give 10 and the upgrade branch.
                    if ((invitedCount + 1) < myNextLevelOfDistCunt)
                    {
                        //计算当前收益
                        var currInComeMoney = equityCardPrice * oneCommission / 100;
                        myDetail.IsUpGrade = false;
                        myDetail.IsRandom = false;
                        myDetail.Money = Math.Round(currInComeMoney, 2);
                    }
                    else
                    {
                        //判断是否是LV0情况
                        if (myLevel.Name == "LV.0")
                        {
                            //计算收益，当前邀请人数+1达到了下一个等级添加条件，计算收益为下一等级条件
                            var currInComeMoney = equityCardPrice * upGradeCommission / 100 + upGradeBonus;
                            // For LV.0 the next invite is priced at the next level's commission
                            // plus its bonus. Example: a price of 199 at 10 percent with a bonus
                            // of 5 gives 19.90 + 5 = 24.90.
                            myDetail.IsUpGrade = true;
                            myDetail.IsRandom = false;
                            myDetail.Money = Math.Round(currInComeMoney, 2);
                        }
                        //判断是否是LV3,LV4
                        else if(myLevel.Name == "LV.3" || myLevel.Name == "LV.4")
                        {
                            //计算收益，当前邀请人数+1达到了下一个等级添加条件，计算收益为下一等级条件
                            var currInComeMoney = equityCardPrice * oneCommission / 100 + upGradeBonus;
                            // For LV.3 and LV.4 the current commission is kept and the next
                            // level's bonus is added. Example: a price of 199 at 8 percent with a
                            // bonus of 5 gives 15.92 + 5 = 20.92.
                            myDetail.IsUpGrade = true;
                            myDetail.IsRandom = false;
                            myDetail.Money = Math.Round(currInComeMoney, 2);
                        }
                        //判断是否是LV1,LV2
                        else if(myLevel.Name == "LV.1" || myLevel.Name == "LV.2")
                        {
                            //随机奖励
                            myDetail.IsUpGrade = true;
                            // For LV.1 and LV.2 only the flags are set and Money keeps its
                            // default. A level name matching none of these cases sets neither
                            // flags nor Money.
                            myDetail.IsRandom = true;
                        }
                    }
                }

                // The current-level entry always comes first in the list.
                equityCardUserLevelDetailList.Add(myDetail);
                #endregion
                //获取当前用户等级信息，进行排序，获取比用户等级高的等级
                var greaterLevelDetailList = allLevel
                    .Where(s => s.Sort > myLevel.Sort)
                    .OrderBy(s => s.Sort)
                    .ToList();

                // Each higher level gets its own entry, using the same invite count as the current
                // one.
                foreach (var level in greaterLevelDetailList)
                {
                    var greaterDetail = new EquityCardUserLevelDetailDto();

                    // A higher level's income is its own layer-1 percent of the card price, with
                    // no bonus added.
                    var greaterConfig = JsonHelper.Deserialize<DistributionLevelConfig>(level.Config);
                    var tpOneCommission = greaterConfig.CommissionConfigList
                        .FirstOrDefault(x => x.Layer == 1)?.Percent ?? decimal.Zero;

                    //计算当前收益
                    var tpCurrInComeMoney = equityCardPrice * tpOneCommission/ 100;

                    greaterDetail.DistributionLevelId = level.Id;
                    greaterDetail.DistributionLevelName = level.Name;
                    greaterDetail.DistributionLevelSynopsis = level.Synopsis;
                    greaterDetail.ICO = level.ICO;
                    greaterDetail.CardBackGroundColor = level.CardBackGroundColor;
                    greaterDetail.CardBackGroundImage = level.CardBackGroundImage;
                    greaterDetail.InvitedCount = invitedCount;
                    greaterDetail.Money = Math.Round(tpCurrInComeMoney,2);

                    // For levels below the top, NeedCount counts toward the level after this one,
                    // floored at 0.
                    if (level.Id != targetLevelDetail.Id)
                    {
                        var tpNextLevelDetail = allLevel
                            .FirstOrDefault(x => x.Sort == (level.Sort +1));
                        // With no level at Sort + 1 the config string is empty. If deserialization
                        // then yields null or no Condition, the count falls back to 0 and
                        // NeedCount becomes 0.
                        var tpNextLevelConfig = JsonHelper.Deserialize<DistributionLevelConfig>(tpNextLevelDetail?.Config??string.Empty);
                        var tpNextDiscountCount = tpNextLevelConfig?.Condition?.DistributionCount ?? 0;
                        var tpDiscountCount = tpNextDiscountCount - invitedCount;
                        greaterDetail.NeedCount = tpDiscountCount > 0 ? tpDiscountCount : 0;
                    }
                    var tpLevelConfig = JsonHelper.Deserialize<DistributionLevelConfig>(level.Config);
                    // NeedThisCount is this level's own invite condition minus invites made,
                    // floored at 0. Example: a condition of 20 with 6 invites gives 14.
                    var tpDiscountCount2 = tpLevelConfig.Condition.DistributionCount - invitedCount;
                    greaterDetail.NeedThisCount = tpDiscountCount2 > 0 ? tpDiscountCount2 : 0;
                    equityCardUserLevelDetailList.Add(greaterDetail);
                }

                response.EquityCardUserLevelDetailList = equityCardUserLevelDetailList;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取我的当前等级及更高等级详情异常");
                throw;
            }

            return response;
        }
        #endregion

        /// <summary>
        /// 创建用户邀请关系
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionUserRelationshipCreateResponseDto> CreateAsync(DistributionUserRelationshipCreateRequestDto input)
        {
            // Returned unchanged when the manager produces nothing, so Result is never set on that
            // path.
            var response = new DistributionUserRelationshipCreateResponseDto();
            try
            {
                var distributionUserRelationshipCreateResponse = new DistributionUserRelationshipCreateResponseDto();

                //已存在邀请关系
                var historyRelationShip = (await _equityCardDistributionUserRelationshipRepository
                    .GetListAsync(x => x.UserId == input.userId && (int)x.Status == 1 && x.SiteCode == input.siteCode))
                    .FirstOrDefault();
                // A user who already has a relationship with status value 1 on this site is
                // reported as success with nothing written, so repeated calls add no duplicate.
                if (historyRelationShip != null)
                {
                    distributionUserRelationshipCreateResponse.Result = true;
                    return distributionUserRelationshipCreateResponse;
                }

                //已购买过权益卡
                var record = (await _equityCardRecordsRepository.GetQueryableAsync())
                    .Count(x => x.UserId == input.userId);
                // A user with any purchase record, for any card or site, is also reported as
                // success, but gets no relationship.
                if (record > 0)
                {
                    distributionUserRelationshipCreateResponse.Result = true;
                    return distributionUserRelationshipCreateResponse;
                }

                // The manager decides, from the site, the user and the inviter code, which rows to
                // build; null means there is nothing to create.
                var relationShip = await _equityCardDistributionUserRelationshipManager.CreateAsync(input.siteCode, input.userId, input.inviterCode);
                if (relationShip == null)
                {
                    return response;
                }

                // The built rows are inserted together and saved when the method's unit of work
                // completes.
                await _equityCardDistributionUserRelationshipRepository.InsertManyAsync(relationShip);
                distributionUserRelationshipCreateResponse.Result = true;
                response = distributionUserRelationshipCreateResponse;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "创建用户邀请关系");
                throw;
            }

            return response;
        }

        /// <summary>
        /// 获取指定用户邀请关系
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<List<EquityCardDistributionUserRelationshipDto>> SelectUserRelationshipAsync([Required(ErrorMessage = "{0}不能为空。")] Guid userId)
        {
            var response = new List<EquityCardDistributionUserRelationshipDto>();
            try
            {
                // All rows for the user are fetched and the first is kept. No site or status
                // filter applies, so with several rows the database order decides which one is
                // used.
                var relationships = await _equityCardDistributionUserRelationshipRepository.GetListAsync(x => x.UserId == userId);
                var relationShip = relationships.FirstOrDefault();
                // A user with no relationship gets an empty list.
                if (relationShip == null)
                {
                    return response;
                }

                var userRelationships = new List<EquityCardDistributionUserRelationship> { relationShip };

                //上级的邀请关系
                var relationShip2 = (await _equityCardDistributionUserRelationshipRepository
                    .GetListAsync(x => x.UserId == relationShip.InviterId))
                    .FirstOrDefault();
                // The inviter's own relationship is added when one exists, so the list holds at
                // most two rows. Example: if C was invited by B and B by A, the result is [C←B,
                // B←A].
                if (relationShip2 != null)
                {
                    userRelationships.Add(relationShip2);
                }

                // The object mapper turns each entity into its DTO, keeping the order above.
                var userRelationshipsDtoList = ObjectMapper.Map<List<EquityCardDistributionUserRelationship>, List<EquityCardDistributionUserRelationshipDto>>(userRelationships);
                response = userRelationshipsDtoList;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取指定用户邀请关系");
                throw;
            }

            return response;
        }
    }


}
