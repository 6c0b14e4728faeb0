using System.Security.Cryptography;
using System.Text;

namespace QuaviNia.XTime.Common.Helper.Crypt;

public static class MD5Helper
{
    /// <summary>The MD5 of the UTF-8 text as 32 lower-case hex digits.</summary>
    public static string Get32MD5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}
