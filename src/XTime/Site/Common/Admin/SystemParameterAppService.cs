using QuaviNia.XTime.Site.Common.Admin.Dtos;

namespace QuaviNia.XTime.Site.Common.Admin;

/// <summary>
/// The Site module's system parameters.
/// </summary>
public class SystemParameterAppService
{
    /// <summary>
    /// The parameters loaded in this process; empty until something loads them.
    /// </summary>
    public static List<SystemParameter> SystemParameterList { get; set; } = new List<SystemParameter>();
}
