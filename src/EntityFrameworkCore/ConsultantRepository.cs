/*
 * EF Core repositories over ShopDbContext for Consultant and ConsultantUser, each Guid-keyed and
 * adding nothing to EfCoreRepository. The entities are written as Consultant.Consultant and
 * Consultant.ConsultantUser because the bare name Consultant here means the namespace.
 */
using QuaviNia.XTime.Shop.Consultant.Interface;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class ConsultantRepository : EfCoreRepository<ShopDbContext, Consultant.Consultant, Guid>, IConsultantRepository
{
    public ConsultantRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}

public class ConsultantUserRepository : EfCoreRepository<ShopDbContext, Consultant.ConsultantUser, Guid>, IConsultantUserRepository
{
    public ConsultantUserRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
