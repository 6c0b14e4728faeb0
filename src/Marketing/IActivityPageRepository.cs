/*
 * Gives the standard ABP repository, Guid-keyed, for activity pages.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IActivityPageRepository : IRepository<ActivityPage, Guid>
{
}
