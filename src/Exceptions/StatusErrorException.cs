using Volo.Abp;

namespace QuaviNia.XTime.Shop.Exceptions;

/// <summary>
/// The named thing is in a state that does not allow the change.
/// </summary>
public class StatusErrorException : BusinessException
{
    public StatusErrorException(string name) : base("Shop:StatusError", $"{name} is in a state that does not allow this.")
    {
    }
}
