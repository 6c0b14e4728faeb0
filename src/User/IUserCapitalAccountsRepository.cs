/*
 * ABP repository for UserCapitalAccounts keyed by Guid, adding no queries of its own.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserCapitalAccountsRepository : IRepository<UserCapitalAccounts, Guid>
{
}
