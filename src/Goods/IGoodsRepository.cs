using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Goods;

public interface IGoodsRepository : IRepository<Goods, Guid>
{
}
