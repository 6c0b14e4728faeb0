/*
 * Looks up the one equity-card distribution level record for a user through the repository's
 * queryable and returns it mapped to a DTO, or null when none exists, logging and rethrowing any
 * failure.
 */
using System;
using Volo.Abp.Application.Dtos;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Common;

namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 用户权益卡 等级
    /// </summary>
    [Authorize]
    public class EquityCardDistributionUserLevelsAppService : ApplicationService, IEquityCardDistributionUserLevelsAppService
    {
        private readonly ILogger<EquityCardDistributionUserLevelsAppService> _logger;
        /// <summary>
        /// Source of the user level entities; each lookup goes through its queryable.
        /// </summary>
        private readonly IEquityCardDistributionUserLevelsRepository _distributionUserLevelsRepository;

        public EquityCardDistributionUserLevelsAppService(ILogger<EquityCardDistributionUserLevelsAppService> logger,
            IEquityCardDistributionUserLevelsRepository distributionUserLevelsRepository)
        {
            _logger = logger;
            _distributionUserLevelsRepository = distributionUserLevelsRepository;
        }

        /// <summary>
        /// 根据用户id获取用户的权益卡等级
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<EquityCardDistributionUserLevelsDto> GetByUserIdAsync(Guid userId)
        {
            // The method runs inside a unit of work so the query has an active database context,
            // and RemoteService(false) keeps it from being exposed as a remote API, so only
            // in-process callers use it.
            EquityCardDistributionUserLevelsDto response = new EquityCardDistributionUserLevelsDto();
            try
            {
                // FirstOrDefault runs synchronously on the queryable with no ordering, so if
                // several records share the user id, whichever the store returns first is used.
                var distributionUserLevels = (await _distributionUserLevelsRepository.GetQueryableAsync())
                    .FirstOrDefault(x => x.UserId == userId);
                // A missing record yields null rather than an empty DTO, so callers must
                // null-check the result.
                if (distributionUserLevels == null)
                {
                    response = null;
                    return response;
                }

                // Needs an object-mapping configuration for this entity-to-DTO pair, or the call
                // fails and lands in the catch below.
                var distributionUserLevelsDto = ObjectMapper.Map<EquityCardDistributionUserLevels, EquityCardDistributionUserLevelsDto>(distributionUserLevels);
                
                response = distributionUserLevelsDto;
                return response;
            }
            catch (Exception e)
            {
                // The bare throw rethrows with the original stack trace after logging, so callers
                // still see the failure.
                _logger.LogError(e, "根据用户id获取用户的权益卡等级失败");
                throw;
            }
        }
    }
}
