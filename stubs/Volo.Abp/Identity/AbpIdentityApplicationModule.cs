// Stand-in for ABP's Volo.Abp.Identity (a sign-in service, not rebuilt): the module the shop depends on, and the
// identity user with its name and logins as the shop reads them, and the user manager's query. The user table lives in the shop's DbContext; its
// repository class is in src/EntityFrameworkCore.
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace Volo.Abp.Identity
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpIdentityApplicationModule : AbpModule
    {
    }

    public class IdentityUser : AggregateRoot<Guid>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        /// <summary>The external logins: LoginProvider names the login's client, ProviderKey its key there.</summary>
        [ForeignKey(nameof(IdentityUserLogin.UserId))]
        public virtual ICollection<IdentityUserLogin> Logins { get; protected set; } = new List<IdentityUserLogin>();

        protected IdentityUser()
        {
        }

        public IdentityUser(Guid id) : base(id)
        {
        }
    }

    [PrimaryKey(nameof(UserId), nameof(LoginProvider))]
    public class IdentityUserLogin
    {
        public Guid UserId { get; set; }

        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }
    }

    public interface IIdentityUserRepository : IRepository<IdentityUser, Guid>
    {
    }

    /// <summary>The identity users as a query, through their repository.</summary>
    public class IdentityUserManager : ITransientDependency
    {
        private readonly IIdentityUserRepository _userRepository;

        public IdentityUserManager(IIdentityUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        public Task<IQueryable<IdentityUser>> GetQueryableAsync() => _userRepository.GetQueryableAsync();
    }
}
