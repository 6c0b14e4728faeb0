using Volo.Abp;

namespace QuaviNia.XTime.Shop.Exceptions;

/// <summary>
/// What the call names (its name is the message) does not exist.
/// </summary>
public class DataNotExistsErrorException : BusinessException
{
    public DataNotExistsErrorException(string name) : base("Shop:DataNotExists", $"{name} does not exist.")
    {
    }
}
