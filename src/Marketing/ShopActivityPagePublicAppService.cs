/*
 * Serves an activity page to public callers: it reads the tenant ID from the request's "__tenant"
 * header, switches the current tenant to it, loads the page by ID and maps it to the response DTO.
 * Every failure path returns a default, empty response instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
 
namespace QuaviNia.XTime.Shop.Marketing
{
    /// <summary>
    /// 门店活动页公开服务
    /// </summary>
    public class ShopActivityPagePublicAppService : ApplicationService, IShopActivityPagePublicAppService
    {
        private readonly IActivityPageRepository _activityPageRepository;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<ShopActivityPagePublicAppService> _logger;
        private readonly ICurrentTenant _currentTenant;

        public ShopActivityPagePublicAppService(IActivityPageRepository activityPageRepository, IHttpContextAccessor httpContextAccessor, ILogger<ShopActivityPagePublicAppService> logger, ICurrentTenant currentTenant)
        {
            _activityPageRepository = activityPageRepository;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _currentTenant = currentTenant;
        }

        /// <summary>
        /// 获取活动页详情
        /// </summary>
        [UnitOfWork]
        public virtual async Task<GetShopActivityPageInfoResponseDto> GetShopActivityPageInfoAsync(Guid id)
        {
            var response = new GetShopActivityPageInfoResponseDto();
            try
            {
                // An absent header gives a value with Count zero, which the next line turns into
                // an empty string.
                var tenant = _httpContextAccessor.HttpContext.Request.Headers["__tenant"];
                var tenantId = tenant.Count == 0 ? String.Empty : tenant.ToString();
                if (String.IsNullOrEmpty(tenantId)) _logger.LogWarning($"获取活动页详情，租户不存在，ActivityPageId：{id}");
                // Guid.Parse throws on an empty or malformed value, so a missing header goes to
                // the catch block and the caller gets the empty response.
                _currentTenant.Change(Guid.Parse(tenantId));

                // Runs under the tenant set above; no match leaves the model null.
                var shopActivityPageModel = (await _activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
                if (shopActivityPageModel == null) return response;
                response = ObjectMapper.Map<ActivityPage, GetShopActivityPageInfoResponseDto>(shopActivityPageModel);
            }
            catch (Exception ex)
            {
                // The returned response is whatever was assigned before the failure, normally the
                // new empty DTO.
                _logger.LogError(ex, $"获取活动页详情失败，ActivityPageId：{id}");
            }

            return response;
        }
    }
}
