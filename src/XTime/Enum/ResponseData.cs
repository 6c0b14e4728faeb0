namespace QuaviNia.XTime.Enum;

/// <summary>
/// A call's answer: its status, a message for the caller and the data on success.
/// </summary>
public class ResponseData<T>
{
    public ResponseStatus Status { get; set; }

    public string Message { get; set; }

    public T Data { get; set; }
}
