using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Site.User;

/// <summary>
/// The app sign-in provider registered for IAppLoginProvider.
/// </summary>
public class AppLoginProvider : IAppLoginProvider, ITransientDependency
{
}
