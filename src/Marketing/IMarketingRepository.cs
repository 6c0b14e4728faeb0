using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingRepository : IRepository<Marketing, Guid>
{
}
