// Stand-in for the Util helper library (not served): unique serial numbers.
using System.Security.Cryptography;

namespace Util
{
    public static class Tools
    {
        /// <summary>
        /// A serial unique for practical purposes: the prefix, the local time to the millisecond and six random digits.
        /// </summary>
        public static string getId(string prefix) =>
            prefix + DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
    }
}
