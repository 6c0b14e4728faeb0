/*
 * Stock ABP EF Core repository for OrderGoodsReviews rows in ShopDbContext, keyed by Guid; all
 * behaviour is inherited from the base class.
 */
using QuaviNia.XTime.Shop.Order;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

public class OrderGoodsReviewsRepository : EfCoreRepository<ShopDbContext, OrderGoodsReviews, Guid>, IOrderGoodsReviewsRepository
{
    public OrderGoodsReviewsRepository(IDbContextProvider<ShopDbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
