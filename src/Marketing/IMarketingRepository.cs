using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Marketing;

public interface IMarketingRepository : IRepository<Marketing, Guid>
{
    /// <summary>
    /// Saves the changes of the promotions given.
    /// </summary>
    Task UpdateAsync(List<Marketing> marketings);
}
