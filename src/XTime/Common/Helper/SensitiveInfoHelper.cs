namespace QuaviNia.XTime.Common.Helper;

/// <summary>
/// Masks personal data for display.
/// </summary>
public static class SensitiveInfoHelper
{
    private const int KeptHead = 3;
    private const int KeptTail = 4;

    /// <summary>
    /// The phone number with its middle masked, keeping the first three and the last four characters
    /// (13812345678 gives 138****5678); a value too short to mask anything (seven characters or fewer), empty or
    /// null is returned as it is.
    /// </summary>
    public static string Phone(string phone)
    {
        if (phone == null || phone.Length <= KeptHead + KeptTail)
        {
            return phone;
        }

        return phone[..KeptHead] + new string('*', phone.Length - KeptHead - KeptTail) + phone[^KeptTail..];
    }
}
