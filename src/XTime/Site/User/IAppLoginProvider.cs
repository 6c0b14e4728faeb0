namespace QuaviNia.XTime.Site.User;

/// <summary>
/// The Site module's sign-in of app users; the shop's services take it and call none of its members yet.
/// </summary>
public interface IAppLoginProvider
{
}
