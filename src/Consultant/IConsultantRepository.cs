/*
 * Declares Guid-keyed ABP repositories for Consultant and ConsultantUser, adding nothing to
 * IRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Shop.Consultant.Interface;

public interface IConsultantRepository : IRepository<Consultant, Guid>
{
}

public interface IConsultantUserRepository : IRepository<ConsultantUser, Guid>
{
}
