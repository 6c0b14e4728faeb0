namespace QuaviNia.XTime.Enum;

/// <summary>
/// The outcome of a call that answers with ResponseData. No member is 0, so a status left unset is never Success.
/// </summary>
public enum ResponseStatus
{
    Success = 200,
    ParameterInvalid = 400,
    NoLoggedIn = 401,
    NotFound = 404,
    ServerError = 500
}
