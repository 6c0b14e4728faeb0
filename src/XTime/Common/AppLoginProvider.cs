using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Common;

/// <summary>
/// The app sign-in provider registered for IAppLoginProvider.
/// </summary>
public class AppLoginProvider : IAppLoginProvider, ITransientDependency
{
}
