using System.Text;

namespace QuaviNia.XTime.Helper;

public static class LoginHelper
{
    /// <summary>The UTF-8 text a Base64 referral code carries.</summary>
    public static string DecryptDataBase64Decode(string code) => Encoding.UTF8.GetString(Convert.FromBase64String(code));
}
