/*
 * ABP repository for UserInvoiceTitles keyed by Guid, adding nothing beyond the standard
 * operations.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

public interface IUserInvoiceTitlesRepository : IRepository<UserInvoiceTitles, Guid>
{
}
