/*
 * Serves the signed-in user's member points records: a paged, optionally filtered history for one
 * site, and a current balance with a total of points earned. Both methods read the points
 * repository for the current user id and the Member type, and wrap their result in a ResponseData
 * envelope. On any exception they log it and return the envelope with the exception message,
 * leaving Status at its constructed value. The history method first checks that the site code
 * exists and returns ParameterInvalid if it does not.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.Site;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.User
{
    /// <summary>
    /// The caller must be authenticated, since every query below filters on CurrentUser.Id.
    /// </summary>
    [Authorize]
    public class UserPointsAppService : ApplicationService, IUserPointsAppService
    {
        private readonly ISitesRepository _sitesRepository;
        private readonly IUserPointsRepository _userPointsRepository;
        private readonly ILogger<UserPointsAppService> _logger;


        public UserPointsAppService(ISitesRepository sitesRepository,
            IUserPointsRepository userPointsRepository,
            ILogger<UserPointsAppService> logger)
        {
            _sitesRepository = sitesRepository;
            _userPointsRepository = userPointsRepository;
            _logger = logger;
        }

        /// <summary>
        /// 获取用户积分分页
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<ResponseData<PagedResultDto<GetUserPointResponseDto>>> GetUserPointPageAsync(
            GetUserPointRequestDto input)
        {
            var response = new ResponseData<PagedResultDto<GetUserPointResponseDto>>();
            try
            {
                // The site is looked up only to validate the code; later filters use
                // input.SiteCode directly.
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                if (site == null)
                {
                    response.Status = ResponseStatus.ParameterInvalid;
                    response.Message = "siteCode 不存在";
                    return response;
                }

                // PageSize becomes the page length, and GetSkipCount on the input supplies the
                // offset.
                var requestDto = new PagedAndSortedResultRequestDto
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };

                var query = await _userPointsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Direction filters are applied on top of this, so results always stay within the
                // caller's Member records for the given site.
                query = query.Where(x => x.SiteCode == input.SiteCode && x.UserId == CurrentUser.Id &&
                                         x.Type == UserPointType.Member);
                if (input.UserPointType != null)
                {
                    // Plus keeps rows with positive AddPoints and Minus keeps negative ones. Any
                    // other value, Member included, adds no filter, and only then do zero-point
                    // rows appear.
                    switch (input.UserPointType)
                    {
                        case UserPointType.Plus:
                            query = query.Where(x => x.AddPoints > 0);
                            break;
                        case UserPointType.Minus:
                            query = query.Where(x => x.AddPoints < 0);
                            break;
                    }
                }

                //总数
                var totalCount = query.Count();

                // The total was counted on the filtered query before paging, so it covers every
                // matching row. Rows are ordered newest first, one page is materialized, and each
                // entity is then mapped in memory.
                var list = query.OrderByDescending(x => x.CreateTime).PageBy(requestDto).ToList()
                    .Select(x =>

                    {
                        var item = ObjectMapper.Map<UserPoints, GetUserPointResponseDto>(x);
                        return item;
                    }).ToList();

                response.Data = new PagedResultDto<GetUserPointResponseDto>()
                {
                    Items = list,
                    TotalCount = totalCount
                };

                response.Status = ResponseStatus.Success;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取用户积分明细异常！");
                // Status is not changed here, so callers must rely on Message and Status together.
                response.Message = e.Message;
            }

            return response;
        }

        /// <summary>
        /// 获取用户积分数
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<ResponseData<UserPointsResponseDto>> GetUserPointAsync()
        {
            var response = new ResponseData<UserPointsResponseDto>();
            try
            {
                var result = new UserPointsResponseDto();
                // Unlike the history method, there is no site filter here, so records from every
                // site are included.
                var userPoints = await _userPointsRepository
                    .GetListAsync(x => x.UserId == CurrentUser.Id && x.Type == UserPointType.Member).ConfigureAwait(false);
                if (userPoints.Count > 0)
                {
                    // The balance is taken from NewPoints on the most recent record by CreateTime.
                    // With no records, both result fields keep their defaults.
                    var lastPoint = userPoints.OrderByDescending(x => x.CreateTime).FirstOrDefault();
                    if (lastPoint != null)
                    {
                        result.Count = lastPoint.NewPoints;
                    }

                    // Only gains are summed. For example, records of +50, -20 and +30 give a
                    // TotalCount of 80, while the balance comes from the latest NewPoints.
                    result.TotalCount = userPoints.Where(x => x.AddPoints > 0).Sum(x => x.AddPoints);
                }

                response.Data = result;
                response.Status = ResponseStatus.Success;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取用户积分数异常！");
                // As in the paging method, a failure returns the message with Status untouched.
                response.Message = e.Message;
            }

            return response;
        }
    }
}
