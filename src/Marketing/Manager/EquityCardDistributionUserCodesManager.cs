/*
 * Draws random eight-character invite codes with the cryptographic RandomNumberGenerator.GetString
 * and repeats until the repository holds no code equal to it, checked across all users. The
 * 32-symbol alphabet leaves out I, O, 0 and 1, giving 32^8, about 1.1 trillion, possible codes.
 * Repeats are therefore rare and the loop usually runs once.
 */
using System.Security.Cryptography;
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes a card holder's invite code: eight letters and digits, unused by any other holder. The caller saves.
/// </summary>
public class EquityCardDistributionUserCodesManager : DomainService
{
    private const string CodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private readonly IEquityCardDistributionUserCodesRepository _userCodesRepository;

    public EquityCardDistributionUserCodesManager(IEquityCardDistributionUserCodesRepository userCodesRepository)
    {
        _userCodesRepository = userCodesRepository;
    }

    public async Task<EquityCardDistributionUserCodes> CreateAsync(Guid userId, Status status)
    {
        string code;
        do
        {
            code = RandomNumberGenerator.GetString(CodeCharacters, 8);
        }
        while (await _userCodesRepository.FindAsync(x => x.Code == code).ConfigureAwait(false) != null);

        return new EquityCardDistributionUserCodes { UserId = userId, Code = code, Status = status };
    }
}
