/*
 * Gives the standard ABP repository, Guid-keyed, for group solitaire goods.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IGroupSolitaireGoodsRepository : IRepository<GroupSolitaireGoods, Guid>
{
}
