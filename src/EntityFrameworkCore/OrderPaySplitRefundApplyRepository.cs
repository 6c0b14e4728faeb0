/*
 * Stock ABP EF Core repository for OrderPaySplitRefundApply rows in ShopDbContext, keyed by Guid;
 * every member is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderPaySplitRefundApplyRepository : EfCoreRepository<ShopDbContext, OrderPaySplitRefundApply, Guid>, IOrderPaySplitRefundApplyRepository
{
    public OrderPaySplitRefundApplyRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
