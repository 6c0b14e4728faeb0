using Microsoft.Extensions.Configuration;

namespace QuaviNia.XTime.Common.Helper;

/// <summary>
/// The application's settings for code that reads them statically; the application module sets it at start.
/// </summary>
public static class ConfigHelper
{
    public static IConfiguration Configuration { get; set; }
}
