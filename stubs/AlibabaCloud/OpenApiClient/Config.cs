// Stand-in for the LinkedMall OpenAPI SDK: the client settings (access key pair and endpoint) a client is made with.
namespace AlibabaCloud.OpenApiClient.Models
{
    /// <summary>
    /// The settings of a client. The stand-in needs an Endpoint (it names the mall whose state is used) and answers
    /// 400 "InvalidAccessKeyId.NotFound" to every call while AccessKeyId or AccessKeySecret is missing.
    /// </summary>
    public class Config
    {
        public string AccessKeyId { get; set; }

        public string AccessKeySecret { get; set; }

        public string Endpoint { get; set; }
    }
}
