/*
 * Gives generic CRUD and query access to OrderGoodsReviews rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderGoodsReviewsRepository : IRepository<OrderGoodsReviews, Guid>
{
}
