namespace QuaviNia.XTime.Site.Common.Admin.Dtos;

/// <summary>
/// A system parameter of the Site module.
/// </summary>
public class SystemParameter
{
}
