// Stand-in for the LinkedMall OpenAPI SDK: the result of one stand-in call before it is put into the API's response type.
namespace AlibabaCloud.SDK.Linkedmall20220531.StandIn
{
    /// <summary>What a call answers: HTTP status, success flag, code, message and the model on success.</summary>
    internal sealed class Outcome<T>
    {
        public int StatusCode { get; private init; }

        public bool Success { get; private init; }

        public string Code { get; private init; }

        public string Message { get; private init; }

        public string RequestId { get; } = Guid.NewGuid().ToString();

        public T Model { get; private init; }

        public static Outcome<T> Ok(T model) =>
            new() { StatusCode = 200, Success = true, Code = "0000", Message = "success", Model = model };

        /// <summary>A business refusal: HTTP 200 with Success false and a specific code.</summary>
        public static Outcome<T> Fail(string code, string message) =>
            new() { StatusCode = 200, Success = false, Code = code, Message = message };

        /// <summary>The access key pair is missing: HTTP 400.</summary>
        public static Outcome<T> Denied(string message) =>
            new() { StatusCode = 400, Success = false, Code = "InvalidAccessKeyId.NotFound", Message = message };

        /// <summary>The same refusal carried to an outcome of another model type.</summary>
        public Outcome<TOther> As<TOther>() =>
            new Outcome<TOther> { StatusCode = StatusCode, Success = Success, Code = Code, Message = Message };
    }

    /// <summary>The model of calls that answer none.</summary>
    internal sealed class NoModel
    {
        public static readonly NoModel Value = new();
    }
}
