namespace QuaviNia.XTime.Site.Application;

/// <summary>
/// An application client's settings (ApplicationClients.Config): the app id it has on its platform.
/// </summary>
public class ApplicationClientConfigDto
{
    public string PlatformAppId { get; set; }
}
