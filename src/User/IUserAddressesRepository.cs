using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// ABP repository for UserAddresses keyed by Guid, with no extra queries.
/// </summary>
public interface IUserAddressesRepository : IRepository<UserAddresses, Guid>
{
}
