/*
 * Serves the admin side of activity pages: a paged, filtered list scoped to a site and channel,
 * plus create, update, delete, fetch, status change and copy. Each write method first loads the
 * page by id through the activity-page repository, lets ActivityPageManager build or change the
 * entity, then persists it through the same repository. Every method catches any exception, logs
 * it and returns the response object it held at that point. Because of this, a missing record, a
 * bad code and a failure all reach the caller as a default result rather than as an error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using RedLockNet;
using StackExchange.Redis;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories;
using System.Linq.Expressions;
using Volo.Abp.Uow;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Marketing;

[Authorize]
public class ShopActivityPageAdminAppService : ApplicationService, IShopActivityPageAdminAppService
{
    /// <summary>
    /// The site and channel repositories are used only by the list query, to turn the request's
    /// codes into existing records before filtering.
    /// </summary>
    private readonly ISitesRepository _sitesRepository;
    private readonly IChannelsRepository _channelRepository;
    private readonly IActivityPageRepository _activityPageRepository;
    private readonly ActivityPageManager _activityPageManager;
    private readonly ILogger<ShopActivityPageAdminAppService> _logger;

    public ShopActivityPageAdminAppService(ISitesRepository sitesRepository, IChannelsRepository channelRepository, IActivityPageRepository activityPageRepository, ActivityPageManager activityPageManager, ILogger<ShopActivityPageAdminAppService> logger)
    {
        this._sitesRepository = sitesRepository;
        this._channelRepository = channelRepository;
        this._activityPageRepository = activityPageRepository;
        this._activityPageManager = activityPageManager;
        this._logger = logger;
    }

    /// <summary>
    /// 活动页列表查询
    /// </summary>
    /// <param name="input">活动页列表查询请求体</param>
    /// <returns>返回分页链表</returns>
    [UnitOfWork]
    public async Task<PagedResultDto<GetShopActivityPageResponseDto>> GetShopActivityPageAsync(GetShopActivityPageRequestDto input)
    {
        // This empty page, with a total count of zero, is what the caller gets when the site or
        // channel code is unknown or when the query throws.
        PagedResultDto<GetShopActivityPageResponseDto> response = new PagedResultDto<GetShopActivityPageResponseDto>();
        try
        {
            // An unknown site or channel code returns at once with the empty page, so no
            // activity-page query is run for it.
            var shopSite = await this._sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (shopSite == null)
            {
                return response;
            }

            var shopChannel = await this._channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
            if (shopChannel == null)
            {
                return response;
            }

            // This request object exists only to feed PageBy with the page size and the skip count
            // that the input computes. Ordering is applied explicitly below.
            var request = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            var queryable = await this._activityPageRepository.GetQueryableAsync().ConfigureAwait(false);
            // The site and channel filters always apply. Each WhereIf adds its predicate only when
            // its condition holds, so an empty keyword skips the name match, and a null Status or
            // Type matches every value.
            queryable = queryable.Where(x => x.SiteCode == shopSite.Code && x.ChannelCode == shopChannel.Code)
                .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword))
                .WhereIf(input.Status != null, x => x.Status == input.Status)
                .WhereIf(input.Type != null, x => x.Type == input.Type);
            // The count is taken before paging, so TotalCount covers every matching row and not
            // just the rows on this page.
            long totalCount = queryable.Count();
            // Ordering by Sort descending has to come before PageBy, so that the skip and take
            // work on sorted rows and the highest Sort values appear first.
            var dataList = queryable.OrderByDescending(x => x.Sort).PageBy(request).ToList();
            var result = dataList.Select(x => this.ObjectMapper.Map<ActivityPage, GetShopActivityPageResponseDto>(x)).ToList();
            response = new PagedResultDto<GetShopActivityPageResponseDto>()
            {
                Items = result,
                TotalCount = totalCount
            };
        } catch (Exception e)
        {
            _logger.LogError(e, "分页获取活动页列表异常！");
        }

        return response;
    }

    /// <summary>
    /// 添加活动页
    /// </summary>
    /// <param name="input">添加活动页请求体</param>
    /// <returns>返回操作结果</returns>
    [UnitOfWork]
    public async Task<CreateShopActivityPageResponseDto> CreateShopActivityPageAsync(CreateShopActivityPageRequestDto input)
    {
        var response = new CreateShopActivityPageResponseDto();
        try
        {
            // The manager builds the new entity from the request fields. Insertion follows only if
            // that call returns without throwing.
            var shopActivityPageModel = await this._activityPageManager.CreateAsync(input.SiteCode, input.ChannelCode, input.Name, input.Thumb, input.Synopsis, input.Code, input.Config, input.Status, input.Type, input.Sort).ConfigureAwait(false);
            var result = await this._activityPageRepository.InsertAsync(shopActivityPageModel).ConfigureAwait(false);
            // Success is judged by the returned entity's Id differing from Guid.Empty. If the
            // manager or the insert throws, the catch leaves this response with its default
            // Result.
            response = new CreateShopActivityPageResponseDto()
            {
                Result = result?.Id != Guid.Empty
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "添加活动页异常！");
        }

        return response;
    }

    /// <summary>
    /// 修改活动页
    /// </summary>
    /// <param name="id">要修改的活动页ID</param>
    /// <param name="input">更新活动页请求体</param>
    /// <returns>返回操作结果</returns>
    [UnitOfWork]
    public async Task<UpdateShopActivityPageResponseDto> UpdateShopActivityPageAsync(Guid id, UpdateShopActivityPageRequestDto input)
    {
        var response = new UpdateShopActivityPageResponseDto();
        try
        {
            // The page is fetched as a one-row list filtered by id. An unknown id leaves the
            // default response, so the caller cannot tell it apart from a failed update.
            var shopActivityPageModel = (await this._activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
            if (shopActivityPageModel == null)
            {
                return response;
            }

            // The manager applies the new field values to the loaded entity first. The repository
            // update on the next line then persists those changed values.
            await this._activityPageManager.UpdateAsync(shopActivityPageModel, input.Name, input.Thumb, input.Synopsis, input.Code, input.Config, input.Status, input.Type, input.Sort).ConfigureAwait(false);
            await this._activityPageRepository.UpdateAsync(shopActivityPageModel).ConfigureAwait(false);
            response = new UpdateShopActivityPageResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "修改活动页异常！");
        }

        return response;
    }

    /// <summary>
    /// 删除活动页
    /// </summary>
    /// <param name="id">要删除的活动页ID</param>
    /// <returns>返回操作结果</returns>
    [UnitOfWork]
    public async Task<DeleteShopActivityPageResponseDto> DeleteShopActivityPageAsync(Guid id)
    {
        var response = new DeleteShopActivityPageResponseDto();
        try
        {
            // As in the other single-record methods, an unknown id returns the default response
            // without attempting a delete.
            var shopActivityPageModel = (await this._activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
            if (shopActivityPageModel == null)
            {
                return response;
            }

            // Result becomes true only after DeleteAsync completes. An exception from the delete
            // skips this assignment and is logged instead.
            await this._activityPageRepository.DeleteAsync(shopActivityPageModel).ConfigureAwait(false);

            response = new DeleteShopActivityPageResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "删除活动页异常！");
        }

        return response;
    }

    /// <summary>
    /// 获取单个活动页
    /// </summary>
    /// <param name="id">活动页ID</param>
    /// <returns>活动页信息</returns>
    [UnitOfWork]
    public async Task<GetShopActivityPageInfoResponseDto> GetShopActivityPageInfoAsync(Guid id)
    {
        var response = new GetShopActivityPageInfoResponseDto();
        try
        {
            // When the id is not found, the caller receives a freshly constructed DTO rather than
            // null.
            var shopActivityPageModel = (await this._activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
            if (shopActivityPageModel == null)
            {
                return response;
            }

            // The mapped DTO replaces the empty default. A mapping exception is caught below, and
            // the empty DTO is returned.
            response = this.ObjectMapper.Map<ActivityPage, GetShopActivityPageInfoResponseDto>(shopActivityPageModel);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取单个活动页异常！");
        }

        return response;
    }

    /// <summary>
    /// 修改活动页状态
    /// </summary>
    /// <param name="id">活动页Id</param>
    /// <param name="input">活动页状态请求体</param>
    /// <returns>返回操作结果</returns>
    [UnitOfWork]
    public async Task<UpdateShopActivityPageStatusResponseDto> UpdateShopActivityPageStatusAsync(Guid id, UpdateShopActivityPageStatusRequestDto input)
    {
        var response = new UpdateShopActivityPageStatusResponseDto();
        try
        {
            // Same lookup by id as the other methods. A missing page returns the default response
            // and changes nothing.
            var shopActivityPageModel = (await this._activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
            if (shopActivityPageModel == null)
            {
                return response;
            }

            // Only the status is passed to the manager, so the page's other fields keep their
            // stored values when it is saved.
            await this._activityPageManager.UpdateStatus(shopActivityPageModel, input.Status).ConfigureAwait(false);
            await this._activityPageRepository.UpdateAsync(shopActivityPageModel).ConfigureAwait(false);
            response = new UpdateShopActivityPageStatusResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "修改活动页状态异常！");
        }

        return response;
    }

    /// <summary>
    /// 复制活动页
    /// </summary>
    /// <param name="id">活动页Id</param>
    /// <returns>返回操作结果</returns>
    [UnitOfWork]
    public async Task<CopyShopActivityPageResponseDto> CopyShopActivityPageAsync(Guid id)
    {
        var response = new CopyShopActivityPageResponseDto();
        try
        {
            // The source page must exist before it can be copied. An unknown id returns the
            // default response.
            var shopActivityPageModel = (await this._activityPageRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
            if (shopActivityPageModel == null)
            {
                return response;
            }

            // The manager derives a new entity from the loaded one. Only that new entity is
            // inserted, and the source is not passed to any repository write here.
            var newShopActivityPageModel = await this._activityPageManager.CopyAsync(shopActivityPageModel).ConfigureAwait(false);
            await this._activityPageRepository.InsertAsync(newShopActivityPageModel).ConfigureAwait(false);
            // Result is set to true once the insert returns. Any failure in the copy or the insert
            // is logged and leaves the default response.
            response = new CopyShopActivityPageResponseDto()
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "复制活动页异常！");
        }

        return response;
    }
}
