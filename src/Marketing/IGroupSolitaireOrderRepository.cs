/*
 * Gives the standard ABP repository, Guid-keyed, for group solitaire orders.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IGroupSolitaireOrderRepository : IRepository<GroupSolitaireOrder, Guid>
{
}
