/*
 * Repositories for BfMerchantRegister and BfAccountConfig rows, Guid-keyed, with only ABP's
 * standard methods.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Service;

public interface IBfMerchantRegisterRepository : IRepository<BfMerchantRegister, Guid>
{
}

public interface IBfAccountConfigRepository : IRepository<BfAccountConfig, Guid>
{
}
