using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// The user centre's services.
/// </summary>
public interface IUserExtendsAppService : IApplicationService
{
}
