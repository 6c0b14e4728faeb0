/*
 * Gives generic CRUD and query access to OrderPaySplitRefundApply rows keyed by Guid.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Order;

public interface IOrderPaySplitRefundApplyRepository : IRepository<OrderPaySplitRefundApply, Guid>
{
}
