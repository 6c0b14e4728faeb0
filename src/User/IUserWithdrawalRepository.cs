using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// ABP repository for UserWithdrawal keyed by Guid; UserWithdrawalManager reads and inserts through
/// it.
/// </summary>
public interface IUserWithdrawalRepository : IRepository<UserWithdrawal, Guid>
{
}
