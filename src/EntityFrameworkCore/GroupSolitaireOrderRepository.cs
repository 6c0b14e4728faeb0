/*
 * Stock ABP EF Core repository for GroupSolitaireOrder rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class GroupSolitaireOrderRepository : EfCoreRepository<ShopDbContext, GroupSolitaireOrder, Guid>, IGroupSolitaireOrderRepository
{
    public GroupSolitaireOrderRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
