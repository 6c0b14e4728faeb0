/*
 * Application service through which the signed-in user lists, reads, creates, edits, deletes and
 * flags as default their own invoice titles. Every lookup filters on CurrentUser.Id, so a record
 * belonging to another user is treated exactly like a missing one. Building a new entity, changing
 * its fields and changing its default flag are delegated to UserInvoiceTitlesManager, after which
 * the repository persists the result. Each method starts from a freshly constructed response DTO,
 * logs any exception instead of rethrowing it, and returns that DTO unchanged on a miss or a
 * failure, so callers see an unset result rather than an exception.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// 发票抬头服务
/// </summary>
[Authorize]
public class UserInvoiceTitlesAppService :
    ApplicationService, IUserInvoiceTitlesAppService
{
    private readonly IUserInvoiceTitlesRepository _userInvoiceTitlesRepository;
    /// <summary>
    /// Used only by the paging method, to check that the requested site code exists before querying
    /// titles.
    /// </summary>
    private readonly ISitesRepository _sitesRepository;
    private readonly ILogger<UserInvoiceTitlesAppService> _logger;
    private readonly UserInvoiceTitlesManager _userInvoiceTitlesManager;

    public UserInvoiceTitlesAppService(IUserInvoiceTitlesRepository userInvoiceTitlesRepository,
        ISitesRepository sitesRepository, ILogger<UserInvoiceTitlesAppService> logger,
        UserInvoiceTitlesManager userInvoiceTitlesManager)
    {
        _userInvoiceTitlesRepository = userInvoiceTitlesRepository;
        _sitesRepository = sitesRepository;
        _logger = logger;
        _userInvoiceTitlesManager = userInvoiceTitlesManager;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<PagedResultDto<UserInvoiceTitlesPageResponseDto>> UserInvoiceTitlesPageAsync(
        UserInvoiceTitlesPageRequestDto input)
    {
        var response = new PagedResultDto<UserInvoiceTitlesPageResponseDto>();
        try
        {
            // An unknown site code short-circuits to an empty PagedResultDto instead of running
            // the title query.
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site is null) return response;
            var pageRequestDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            var query = await _userInvoiceTitlesRepository.GetQueryableAsync().ConfigureAwait(false);
            // The user and site filters always apply; each WhereIf filter is added only when its
            // optional input is set. The keyword matches a substring of either the title or the
            // taxpayer number.
            query = query.Where(x => x.UserId == CurrentUser.Id && x.SiteCode == input.SiteCode)
                .WhereIf(!string.IsNullOrEmpty(input.Keyword), x =>
                    x.Title.Contains(input.Keyword) || x.TaxpayerNo.Contains(input.Keyword))
                .WhereIf(input.InvoiceTitleType.HasValue, x => x.InvoiceTitleType == input.InvoiceTitleType)
                .WhereIf(input.TaxInvoiceType.HasValue, x => x.TaxInvoiceType == input.TaxInvoiceType)
                .WhereIf(input.IsDefault.HasValue, x => x.IsDefault == input.IsDefault);
            // Counting runs on the filtered query before ordering and paging, so TotalCount is the
            // number of all matches, not the size of the current page.
            var totalCount = query.Count();
            // Newest CreateTime comes first, and PageBy applies SkipCount and MaxResultCount. The
            // first ToList materialises the page, so the mapping that follows runs in memory
            // rather than inside the database query.
            var items = query.OrderByDescending(x => x.CreateTime).PageBy(pageRequestDto)
                .ToList().Select(x =>
                {
                    var dto = ObjectMapper.Map<UserInvoiceTitles, UserInvoiceTitlesPageResponseDto>(x);
                    return dto;
                }).ToList();

            response = new PagedResultDto<UserInvoiceTitlesPageResponseDto>()
            {
                Items = items,
                TotalCount = totalCount
            };
        }
        catch (Exception e)
        {
            // Because response is reassigned only after both queries succeed, a failure at any
            // step returns the empty page created at the start.
            _logger.LogError(e, "分页获取发票抬头列表异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<UserInvoiceTitlesResponseDto> UserInvoiceTitleAsync(Guid id)
    {
        var response = new UserInvoiceTitlesResponseDto();
        try
        {
            // Matching on both Id and UserId means a valid id that belongs to someone else yields
            // the empty response DTO.
            var userInvoiceTitle = await _userInvoiceTitlesRepository
                .FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id)
                .ConfigureAwait(false);
            if (userInvoiceTitle is null) return response;
            response =
                ObjectMapper.Map<UserInvoiceTitles, UserInvoiceTitlesResponseDto>(userInvoiceTitle);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取发票抬头详情异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<CreateUserInvoiceTitleResponseDto> CreateUserInvoiceTitleAsync(
        CreateUserInvoiceTitleRequestDto input)
    {
        var response = new CreateUserInvoiceTitleResponseDto();
        try
        {
            // CurrentUser.Id.Value throws when there is no user id; the catch then logs the error
            // and returns the response without Result set to true. The manager only builds the
            // entity, so the insert below is what actually stores it.
            var shopCouponModel = await _userInvoiceTitlesManager.CreateAsync(input.SiteCode, CurrentUser.Id.Value,
                input.TaxInvoiceType, input.InvoiceTitleType, input.Title, input.TaxpayerNo, input.OpeningBank, input.BankAccount, input.CompanyAddress,input.CompanyMoblie,input.IsDefault).ConfigureAwait(false);
            await _userInvoiceTitlesRepository.InsertAsync(shopCouponModel).ConfigureAwait(false);
            // Result is set to true only after the insert call has returned.
            response = new CreateUserInvoiceTitleResponseDto {Result = true};
        }
        catch (Exception e)
        {
            _logger.LogError(e, "添加发票抬头异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<UpdateUserInvoiceTitleResponseDto> UpdateUserInvoiceTitleAsync(Guid id,
        UpdateUserInvoiceTitleRequestDto input)
    {
        var response = new UpdateUserInvoiceTitleResponseDto();
        try
        {
            var userInvoiceTitles =
                    await _userInvoiceTitlesRepository.FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id)
                        .ConfigureAwait(false);

            if (userInvoiceTitles is null) return response;
            // The manager changes the loaded entity in place, and the repository update then saves
            // it. TaxInvoiceType and SiteCode are not passed, so this call leaves them as they
            // were.
            await _userInvoiceTitlesManager.UpdateAsync(userInvoiceTitles,input.InvoiceTitleType, input.Title,
                input.TaxpayerNo, input.OpeningBank, input.BankAccount, input.CompanyAddress, input.CompanyMoblie,
                input.IsDefault).ConfigureAwait(false);
            await _userInvoiceTitlesRepository.UpdateAsync(userInvoiceTitles).ConfigureAwait(false);
            response = new UpdateUserInvoiceTitleResponseDto {Result = true};
        }
        catch (Exception e)
        {
            _logger.LogError(e, "修改发票抬头异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<DeleteUserInvoiceTitleResponseDto> DeleteUserInvoiceTitleAsync(Guid id)
    {
        var response = new DeleteUserInvoiceTitleResponseDto();
        try
        {
            var userInvoiceTitles =
                await _userInvoiceTitlesRepository.FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id)
                    .ConfigureAwait(false);

            if (userInvoiceTitles is null) return response;
            // The entity is deleted only after the same ownership check used by the read and
            // update methods.
            await _userInvoiceTitlesRepository.DeleteAsync(userInvoiceTitles).ConfigureAwait(false);
            response = new DeleteUserInvoiceTitleResponseDto {Result = true};
        }
        catch (Exception e)
        {
            _logger.LogError(e, "删除发票抬头异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(false)]
    public async Task<UserInvoiceTitleIsDefaultResponseDto> UserInvoiceTitleIsDefaultAsync(Guid id,
        UserInvoiceTitleIsDefaultRequestDto input)
    {
        var response = new UserInvoiceTitleIsDefaultResponseDto();
        try
        {
            var userInvoiceTitles =
                await _userInvoiceTitlesRepository.FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id)
                    .ConfigureAwait(false);

            if (userInvoiceTitles is null) return response;
            // SetDefaultTitle receives the requested flag rather than always setting true, so this
            // one method can both set and clear the default. The repository update afterwards
            // saves the loaded entity.
            await _userInvoiceTitlesManager.SetDefaultTitle(userInvoiceTitles,input.IsDefault).ConfigureAwait(false);
            await _userInvoiceTitlesRepository.UpdateAsync(userInvoiceTitles).ConfigureAwait(false);
            response = new UserInvoiceTitleIsDefaultResponseDto {Result = true};
        }
        catch (Exception e)
        {
            _logger.LogError(e, "是否默认发票抬头异常！");
        }

        return response;
    }
}
