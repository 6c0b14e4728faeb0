/*
 * Gives the standard ABP repository, Guid-keyed, for group solitaires.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IGroupSolitaireRepository : IRepository<GroupSolitaire, Guid>
{
}
