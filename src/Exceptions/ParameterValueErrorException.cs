using Volo.Abp;

namespace QuaviNia.XTime.Shop.Exceptions;

/// <summary>
/// The value of the named parameter is not allowed.
/// </summary>
public class ParameterValueErrorException : BusinessException
{
    public ParameterValueErrorException(string name) : base("Shop:ParameterValueError", $"{name} has a value that is not allowed.")
    {
    }
}
