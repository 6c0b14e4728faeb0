/*
 * Stock ABP EF Core repository for ProbabilityGames rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Marketing;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ProbabilityGamesRepository : EfCoreRepository<ShopDbContext, ProbabilityGames, Guid>, IProbabilityGamesRepository
{
    public ProbabilityGamesRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
