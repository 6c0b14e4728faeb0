/*
 * Draws random eight-character codes until the repository holds no row with the same code, then
 * returns an unsaved DistributionUserCodes for the user with the given status.
 */
using System.Security.Cryptography;
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Makes a user's invite code: eight letters and digits, unused by any other user. The caller saves.
/// </summary>
public class DistributionUserCodesManager : DomainService
{
    /// <summary>
    /// Thirty-two symbols, with I, O, 0 and 1 left out.
    /// </summary>
    private const string CodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private readonly IDistributionUserCodesRepository _userCodesRepository;

    public DistributionUserCodesManager(IDistributionUserCodesRepository userCodesRepository)
    {
        _userCodesRepository = userCodesRepository;
    }

    public async Task<DistributionUserCodes> CreateAsync(Guid userId, Status status)
    {
        string code;
        do
        {
            // Each of the eight characters is picked from CodeCharacters by the cryptographic
            // random generator.
            code = RandomNumberGenerator.GetString(CodeCharacters, 8);
        }
        while (await _userCodesRepository.FindAsync(x => x.Code == code).ConfigureAwait(false) != null);

        return new DistributionUserCodes { UserId = userId, Code = code, Status = status };
    }
}
