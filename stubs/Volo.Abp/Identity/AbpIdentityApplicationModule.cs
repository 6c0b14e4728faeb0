// Stand-in for ABP's Volo.Abp.Identity.Application module (a sign-in service, not rebuilt): the module the
// shop depends on. Identity users and their repository come with the area that first calls them.
using Volo.Abp.Application;
using Volo.Abp.Modularity;

namespace Volo.Abp.Identity
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpIdentityApplicationModule : AbpModule
    {
    }
}
