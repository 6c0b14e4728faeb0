namespace QuaviNia.XTime.Common.Dtos;

/// <summary>
/// A BaoFu merchant's settings, kept as JSON in BfAccountConfig.Config: the API address and the certificate files.
/// </summary>
public class BfAccountConfigDto
{
    public string ApiUrl { get; set; }

    /// <summary>
    /// The merchant's private-key certificate (.pfx).
    /// </summary>
    public string PfxFileName { get; set; }

    /// <summary>
    /// The password of the .pfx file.
    /// </summary>
    public string PrivatePw { get; set; }

    /// <summary>
    /// BaoFu's public-key certificate (.cer).
    /// </summary>
    public string CerFileName { get; set; }
}
