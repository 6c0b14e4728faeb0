/*
 * Manages the invitation relationships between users within a site. Creation first rejects a user
 * who already has a Normal relationship on that site. It then has
 * DistributionUserRelationshipManager build records from the inviter code and inserts them in one
 * batch inside a unit of work. The read methods return either a user's own relationship plus the
 * one directly above it, or a page of the users that the signed-in user invited on a site.
 * CreateUserRelationshipAsync wraps creation and takes the user from the signed-in identity rather
 * than from the request.
 */
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Distribution.Manager;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using QuaviNia.XTime;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Distribution
{
    /// <summary>
    /// Requires an authenticated caller; GetPageAsync and CreateUserRelationshipAsync both depend
    /// on CurrentUser.Id being set.
    /// </summary>
    [Authorize]
    public class DistributionUserRelationshipAppService : ApplicationService, IDistributionUserRelationshipAppService
    {
        private readonly IDistributionUserRelationshipRepository _iDistributionUserRelationshipRepository;
        private readonly DistributionUserRelationshipManager _distributionUserRelationshipManager;
        private readonly ILogger<DistributionUserRelationshipAppService> _logger;

        public DistributionUserRelationshipAppService(IDistributionUserRelationshipRepository iDistributionUserRelationshipRepository, DistributionUserRelationshipManager distributionUserRelationshipManager, ILogger<DistributionUserRelationshipAppService> logger)
        {
            _iDistributionUserRelationshipRepository = iDistributionUserRelationshipRepository;
            _distributionUserRelationshipManager = distributionUserRelationshipManager;
            _logger = logger;
        }



        #region 方法


        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionUserRelationshipCreateResponseDto> CreateFunctionAsync(DistributionUserRelationshipCreateRequestDto input)
        {
            DistributionUserRelationshipCreateResponseDto response = new DistributionUserRelationshipCreateResponseDto();
            DistributionUserRelationshipCreateResponseDto data = new DistributionUserRelationshipCreateResponseDto();
            // Only a Normal-status record for the same user and site counts as existing, so
            // records in other states or on other sites do not block creation.
            DistributionUserRelationship? historyRelationShip = (await _iDistributionUserRelationshipRepository.GetListAsync(x => x.UserId == input.userId && x.Status ==DistributionUserRelationshipStatusEmnu.Normal && x.SiteCode==input.siteCode)).FirstOrDefault();
            // On an existing relationship the error is logged and the untouched response object is
            // returned, with nothing inserted.
            if (historyRelationShip != null) { 
                _logger.LogError("邀请关系已存在：userId:"+input.userId);
                data.Result = true;
                return response;
            }
            var relationShip = await _distributionUserRelationshipManager.CreateAsync(input.siteCode, input.userId, input.inviterCode);
            // When the manager yields null, the default response is returned and nothing is
            // written.
            if(relationShip == null) { 
                return response;
            }
            // The manager's result is a collection written in one batch; the unit of work makes
            // this insert commit together with the earlier existence check.
            await _iDistributionUserRelationshipRepository.InsertManyAsync(relationShip);
            data.Result = true;
            response = data;
            return response;
        }
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<List<DistributionUserRelationshipDto>> SelectUserRelationshipFunctionAdminAsync([Required(ErrorMessage = "{0}不能为空。")] Guid userId)
        {
            List<DistributionUserRelationshipDto> response = new List<DistributionUserRelationshipDto>();
            // Unlike creation, this lookup filters on neither status nor site, and takes whichever
            // matching record comes first.
            List<DistributionUserRelationship> queryData = await _iDistributionUserRelationshipRepository.GetListAsync(x => x.UserId == userId);
            DistributionUserRelationship? relationShip = queryData.FirstOrDefault();
            if (relationShip == null) { 
                return response;
            }
            List<DistributionUserRelationship> userRelationships = new List<DistributionUserRelationship>();
            userRelationships.Add(relationShip);
            // Goes up one level: the inviter's own record, found by matching its UserId to this
            // record's InviterId, is added if present. The list therefore holds at most two
            // entries, with the user first and the inviter second.
            var parentData = (await _iDistributionUserRelationshipRepository.GetListAsync(x => x.UserId == relationShip.InviterId)).FirstOrDefault();
            if (parentData != null) {
                userRelationships.Add(parentData);
            }
            List<DistributionUserRelationshipDto> dtos = new List<DistributionUserRelationshipDto>();
            dtos = ObjectMapper.Map<List<DistributionUserRelationship>,List<DistributionUserRelationshipDto>>(userRelationships);
            response = dtos;
            return response;
        }
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<PagedResultDto<DistributionUserRelationshipPageResponseDto>> GetPageAsync(DistributionUserRelationshipPageRequestDto input)
        {
            var data = new PagedResultDto<DistributionUserRelationshipPageResponseDto>();
            var pagedAndSorted = new PagedAndSortedResultRequestDto();
            pagedAndSorted.MaxResultCount = input.PageSize;
            pagedAndSorted.SkipCount = input.GetSkipCount();
            // Limits the query to direct invitees of the signed-in user on the requested site;
            // nothing runs until ToList and Count.
            var queryAble = (await _iDistributionUserRelationshipRepository.GetQueryableAsync()).Where(relationship => relationship.InviterId == CurrentUser.Id && relationship.SiteCode == input.SiteCode);
            var queryData = queryAble.Select(relationship => new { Relationship = relationship });
            var dto = queryData.PageBy(pagedAndSorted).Select(x => new DistributionUserRelationshipPageResponseDto
            {
                Id = x.Relationship.Id,
                UserId = x.Relationship.UserId,
                UserName = x.Relationship.UserName,
                InviterId = x.Relationship.InviterId,
                InviterName = x.Relationship.InviterName,
                Layer = x.Relationship.Layer,
                CreateDate = x.Relationship.CreateDate
            }).ToList();
            // The total is counted on the unpaged query in a separate round trip, so it covers
            // every matching invitee, not just the current page.
            var count = queryData.Count();
            data = new PagedResultDto<DistributionUserRelationshipPageResponseDto>(count, dto);
            return data;
        }
        #endregion

        [UnitOfWork]
        [RemoteService(false)]
        public async Task<DistributionUserRelationshipCreateResponseDto> CreateUserRelationshipAsync(CreateUserRelationshipRequestDto input) {
            // Uses the signed-in user's id rather than any caller-supplied id; the cast to Guid
            // throws if there is no current user id.
            return await CreateFunctionAsync(new DistributionUserRelationshipCreateRequestDto() { inviterCode = input.inviterCode, siteCode = input.siteCode, userId = (Guid)CurrentUser.Id! });
        }
    }
}
