using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Site;

/// <summary>
/// The sibling Site module (sites, applications, user logins) that the shop reads.
/// </summary>
public class SiteApplicationModule : AbpModule
{
}
