using System.Text;
using Newtonsoft.Json;

namespace QuaviNia.XTime.Common.Helper.Net;

/// <summary>
/// JSON over HTTP with a client from the factory.
/// </summary>
public class HttpClientHelper
{
    private readonly IHttpClientFactory _httpClientFactory;

    private HttpClientHelper(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public static HttpClientHelper Create(IHttpClientFactory httpClientFactory) => new(httpClientFactory);

    /// <summary>
    /// Sends the request (with the JSON body, if any, and the headers) and reads the answer's JSON as T; an answer
    /// that is not a success status throws.
    /// </summary>
    public async Task<T> ExecuteAsync<T>(string url, HttpMethod method, string body, Dictionary<string, string> headers)
    {
        using var request = new HttpRequestMessage(method, url);
        foreach (var header in headers)
        {
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
        if (!string.IsNullOrEmpty(body))
        {
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        }

        using var response = await _httpClientFactory.CreateClient().SendAsync(request);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }
}
