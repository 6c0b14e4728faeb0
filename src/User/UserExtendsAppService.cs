/*
 * An ABP application service whose calls require an authorized user; it adds nothing beyond its
 * base class.
 */
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Domain;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// 用户中心应用层服务
/// </summary>
[Authorize]
public class UserExtendsAppService : ApplicationService,IUserExtendsAppService
{
    /// <summary>
    /// Takes no dependencies; helpers come from the ApplicationService base class.
    /// </summary>
    public UserExtendsAppService()
    {
    }
}
