/*
 * Lets the logged-in user read, delete, edit, add and page through their own addresses, each
 * method wrapping its result in a ResponseData whose status starts as ServerError and is
 * overwritten with NoLoggedIn, NotFound or Success. Every method requires a current user id, and
 * the single-address methods look a row up by both address id and that user id, so another user's
 * address is treated as missing. Create and update hand field changes to UserAddressesManager and
 * then persist through the repository. When the input is marked default, every other address of
 * the user is then set non-default and saved.
 */
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.User.Dto;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Helper;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// 用户
/// </summary>
public class UserAddressesAppService : ApplicationService, IUserAddressesAppService
{
    private readonly IUserAddressesRepository _userAddressesRepository;
    private readonly ISitesRepository _sitesRepository;
    /// <summary>
    /// Entities are passed to this manager to set their fields, and each changed entity is then
    /// saved separately through the address repository.
    /// </summary>
    private readonly UserAddressesManager _userAddressesManager;
    /// <summary>
    /// Read in every method to scope lookups and queries to the signed-in user.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    private readonly ILogger<UserAddressesAppService> _logger;

    public UserAddressesAppService(IUserAddressesRepository userAddressesRepository, ISitesRepository sitesRepository, UserAddressesManager userAddressesManager, ICurrentUser currentUser, IUsersRepository usersRepository, ILogger<UserAddressesAppService> logger)
    {
        _userAddressesRepository = userAddressesRepository;
        _sitesRepository = sitesRepository;
        _userAddressesManager = userAddressesManager;
        _currentUser = currentUser;
        _logger = logger;
    }

    /// <summary>
    /// 查询用户地址
    /// </summary>
    /// <param name="addressId"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<ResponseData<UserAddressesDto>> GetUserAddressesAsync(Guid addressId)
    {
        // Stays ServerError unless one of the explicit branches below replaces it.
        var response = new ResponseData<UserAddressesDto>
        {
            Status = ResponseStatus.ServerError
        };

        try
        {
            // A missing id means no authenticated user, so the method returns before touching the
            // repository.
            if (!_currentUser.Id.HasValue)
            {
                response.Status = ResponseStatus.NoLoggedIn;
                response.Message = "用户未登录";
                return response;
            }

            // Matching on both the address id and the current user id means an address owned by
            // someone else returns null and is reported as not found.
            var userAddress = await _userAddressesRepository.FindAsync(x => x.Id == addressId && x.UserId == _currentUser.Id, true).ConfigureAwait(false);

            if (userAddress == null)
            {
                response.Status = ResponseStatus.NotFound;
                response.Message = "地址不存在";
                return response;
            }

            var userAddressDto = new UserAddressesDto();
            JsonHelper.CopyProperties(userAddress, userAddressDto);

            response.Data = userAddressDto;
            response.Status = ResponseStatus.Success;
        }
        catch (Exception e)
        {
            // The message is set but the exception is rethrown, so the caller sees the exception
            // rather than this response.
            response.Message = e.ToString();
            throw;
        }

        return response;
    }

    /// <summary>
    /// 删除用户地址
    /// </summary>
    /// <param name="addressId"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<ResponseData<UserAddressesCreateUpdateResponseDto>> DeleteUserAddressesAsync(Guid addressId)
    {
        var response = new ResponseData<UserAddressesCreateUpdateResponseDto>
        {
            Status = ResponseStatus.ServerError
        };

        try
        {
            if (!_currentUser.Id.HasValue)
            {
                response.Status = ResponseStatus.NoLoggedIn;
                response.Message = "用户未登录";
                return response;
            }

            // Same owner-scoped lookup as the read method, so a user can only delete their own
            // addresses.
            var userAddress = await _userAddressesRepository.FindAsync(x => x.Id == addressId && x.UserId == _currentUser.Id, true).ConfigureAwait(false);

            if (userAddress == null)
            {
                response.Status = ResponseStatus.NotFound;
                response.Message = "地址不存在";
                return response;
            }

            await _userAddressesRepository.DeleteAsync(userAddress).ConfigureAwait(false);

            response.Status = ResponseStatus.Success;
        }
        catch (Exception e)
        {
            // Rethrown as in the other methods, so no response is returned on failure.
            response.Message = e.ToString();
            throw;
        }

        return response;
    }

    /// <summary>
    /// 更改用户地址
    /// </summary>
    /// <param name="addressId"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<ResponseData<UserAddressesCreateUpdateResponseDto>> UpdateUserAddressesAsync(Guid addressId, UserAddressesUpdateRequestDto input)
    {
        var response = new ResponseData<UserAddressesCreateUpdateResponseDto>
        {
            Status = ResponseStatus.ServerError
        };

        try
        {
            if (!_currentUser.Id.HasValue)
            {
                response.Status = ResponseStatus.NoLoggedIn;
                response.Message = "用户未登录";
                return response;
            }

            var userAddress = await _userAddressesRepository.FindAsync(x => x.Id == addressId && x.UserId == _currentUser.Id, true).ConfigureAwait(false);

            if (userAddress == null)
            {
                response.Status = ResponseStatus.NotFound;
                response.Message = "地址不存在";
                return response;
            }

            // The manager applies the new values, including IsDefault, to the loaded entity; the
            // site code and owner are not passed and are left as they are.
            await _userAddressesManager.UpdateAsync(userAddress, input.ProvinceId, input.ProvinceName, input.CityId, input.CityName, input.CountyId, input.CountyName, input.Address, input.UserName, input.Mobile, input.IsDefault).ConfigureAwait(false);
            await _userAddressesRepository.UpdateAsync(userAddress).ConfigureAwait(false);

            // Runs after this address is saved so that it keeps the default flag while the rest
            // are cleared. If IsDefault is false, the other addresses are untouched, so the user
            // can end up with no default address.
            if (input.IsDefault)
            {
                // This list is not filtered by site code, so making an address default clears the
                // flag on the user's addresses across every site. For example, a user has A as
                // default and edits B with IsDefault true: A is set to false and saved.
                var userAddresss = await _userAddressesRepository.GetListAsync(x => x.UserId == _currentUser.Id && x.Id != userAddress.Id).ConfigureAwait(false);
                if (userAddresss.Count > 0)
                {
                    foreach (var item in userAddresss)
                    {
                        await _userAddressesManager.UpdateIsDefaultAsync(item, false).ConfigureAwait(false);
                        await _userAddressesRepository.UpdateAsync(item).ConfigureAwait(false);
                    }
                }
            }

            response.Status = ResponseStatus.Success;
        }
        catch (Exception e)
        {
            response.Message = e.ToString();
            throw;
        }

        return response;
    }

    /// <summary>
    /// 添加用户地址
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<ResponseData<UserAddressesCreateUpdateResponseDto>> CreateUserAddressesAsync(UserAddressesCreateRequestDto input)
    {
        var response = new ResponseData<UserAddressesCreateUpdateResponseDto>
        {
            Status = ResponseStatus.ServerError
        };

        try
        {
            if (!_currentUser.Id.HasValue)
            {
                response.Status = ResponseStatus.NoLoggedIn;
                response.Message = "用户未登录";
                return response;
            }

            // The id is generated here. Reading Id.Value is valid because the null case returned
            // above.
            var userAddress = await _userAddressesManager.CreateAsync(Guid.NewGuid(), input.SiteCode, _currentUser.Id.Value, input.ProvinceId, input.ProvinceName, input.CityId, input.CityName, input.CountyId, input.CountyName, input.Address, input.UserName, input.Mobile, input.IsDefault).ConfigureAwait(false);
            // Inserted before the demotion loop, which excludes it by id so the new address keeps
            // its default flag.
            await _userAddressesRepository.InsertAsync(userAddress).ConfigureAwait(false);

            if (input.IsDefault)
            {
                // Like the update path, this list covers all of the user's sites, not only
                // input.SiteCode.
                var userAddresss = await _userAddressesRepository.GetListAsync(x => x.UserId == _currentUser.Id.Value && x.Id != userAddress.Id).ConfigureAwait(false);
                if (userAddresss.Count > 0)
                {
                    foreach (var item in userAddresss)
                    {
                        await _userAddressesManager.UpdateIsDefaultAsync(item, false).ConfigureAwait(false);
                        await _userAddressesRepository.UpdateAsync(item).ConfigureAwait(false);
                    }
                }
            }

            response.Status = ResponseStatus.Success;
        }
        catch (Exception e)
        {
            response.Message = e.ToString();
            throw;
        }

        return response;
    }

    /// <summary>
    /// 分页查询用户地址
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<ResponseData<PagedResultDto<UserAddressesPageResponseDto>>> GetUserAddressesPageAsync(UserAddressesPageRequestDto input)
    {
        var response = new ResponseData<PagedResultDto<UserAddressesPageResponseDto>>
        {
            Status = ResponseStatus.ServerError
        };

        var requestDto = new PagedAndSortedResultRequestDto();

        try
        {
            // The site is checked before login, so an anonymous caller with an unknown site code
            // gets NotFound rather than NoLoggedIn.
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                response.Status = ResponseStatus.NotFound;
                response.Message = "siteCode 不存在";
                return response;
            }

            if (!_currentUser.Id.HasValue)
            {
                response.Status = ResponseStatus.NoLoggedIn;
                response.Message = "用户未登录";
                return response;
            }

            // Converts the 1-based page index to a skip count. For example, PageIndex 3 with
            // PageSize 10 gives a skip of 20. PageIndex 1 gives 0, and PageIndex 0 gives -10,
            // which is clamped to 0.
            requestDto.MaxResultCount = input.PageSize;
            var skip = (input.PageIndex - 1) * input.PageSize;
            skip = skip > 0 ? skip : 0;
            requestDto.SkipCount = skip;

            // Limits results to the current user's addresses within the requested site.
            var userAddressQueryable = (await _userAddressesRepository.GetQueryableAsync().ConfigureAwait(false)).
                Where(x => x.UserId == _currentUser.Id && x.SiteCode == input.SiteCode);

            // The IsDefault filter applies only when input.IsDefault is true. A value of false or
            // null returns both default and non-default addresses.
            var query = userAddressQueryable.WhereIf(input.IsDefault == true, x => x.IsDefault == input.IsDefault);
            
            // PageBy applies the skip and take from requestDto, and the projection runs when
            // ToList executes the query synchronously.
            var list = query.PageBy(requestDto).Select(x => new UserAddressesPageResponseDto
            {
                Id = x.Id,
                ProvinceId = x.ProvinceId,
                ProvinceName = x.ProvinceName,
                CityId = x.CityId,
                CityName = x.CityName,
                Address = x.Address,
                CountyId = x.CountyId,
                CountyName = x.CountyName,
                UserName = x.UserName,
                Mobile = x.Mobile,
                IsDefault = x.IsDefault,
            }).ToList();

            // The count is taken on the filtered query before paging, so it gives the total number
            // of matches rather than the size of this page.
            var count = query.Count();

            response.Data = new PagedResultDto<UserAddressesPageResponseDto>(count, list);
            response.Status = ResponseStatus.Success;
        }
        catch (Exception e)
        {
            // Unlike the other methods, the exception is not rethrown: the caller receives a
            // ServerError response carrying the exception text.
            response.Message = e.ToString();
        }
        return response;
    }
}
