using Volo.Abp;

namespace QuaviNia.XTime.Shop.Exceptions;

/// <summary>
/// What the call names (its name is the message) exists already.
/// </summary>
public class DataAlreadyExistsErrorException : BusinessException
{
    public DataAlreadyExistsErrorException(string name) : base("Shop:DataAlreadyExists", $"{name} already exists.")
    {
    }
}
