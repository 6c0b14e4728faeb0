using Volo.Abp;

namespace QuaviNia.XTime.Shop.Exceptions;

/// <summary>
/// The named thing is still in use, so the change is refused.
/// </summary>
public class InUseErrorException : BusinessException
{
    public InUseErrorException(string name) : base("Shop:InUseError", $"{name} is in use.")
    {
    }
}
