/*
 * Three Guid-keyed repositories, for SignIn, SignInPrize and SignInRules, with only ABP's standard
 * methods.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Shop;

public interface ISignInRepository : IRepository<SignIn, Guid>
{
}

public interface ISignInPrizeRepository : IRepository<SignInPrize, Guid>
{
}

public interface ISignInRulesRepository : IRepository<SignInRules, Guid>
{
}
