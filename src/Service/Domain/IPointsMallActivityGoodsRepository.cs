/*
 * Repository for PointsMallActivityGoods rows, Guid-keyed, adding nothing to ABP's.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Service;

public interface IPointsMallActivityGoodsRepository : IRepository<PointsMallActivityGoods, Guid>
{
}
