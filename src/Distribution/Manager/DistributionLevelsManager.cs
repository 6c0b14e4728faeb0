/*
 * Builds and edits DistributionLevels in memory. Creation fixes the site code, then reuses the
 * full update, so both paths assign the same fields. IsDefault is stored as given, and nothing
 * here clears the flag on a site's other levels, so keeping one default per site is left to the
 * caller.
 */
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Makes and changes distribution levels; the caller saves.
/// </summary>
public class DistributionLevelsManager : DomainService
{
    public async Task<DistributionLevels> CreateAsync(string siteCode, string name, string synopsis, bool isDefault, string ico, string cardBackGroundColor, string cardBackGroundImage, string config, int sort, Status status)
    {
        var level = new DistributionLevels { SiteCode = siteCode };
        await UpdateAsync(level, name, synopsis, isDefault, ico, cardBackGroundColor, cardBackGroundImage, config, sort, status).ConfigureAwait(false);
        return level;
    }

    /// <summary>
    /// Overwrites every editable field, Config included as an opaque string; SiteCode is left
    /// untouched.
    /// </summary>
    public Task UpdateAsync(DistributionLevels level, string name, string synopsis, bool isDefault, string ico, string cardBackGroundColor, string cardBackGroundImage, string config, int sort, Status status)
    {
        level.Name = name;
        level.Synopsis = synopsis;
        level.IsDefault = isDefault;
        level.ICO = ico;
        level.CardBackGroundColor = cardBackGroundColor;
        level.CardBackGroundImage = cardBackGroundImage;
        level.Config = config;
        level.Sort = sort;
        level.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets only this level's flag, so moving the default means calling this on two levels.
    /// </summary>
    public Task UpdateIsDefaultAsync(DistributionLevels level, bool isDefault)
    {
        level.IsDefault = isDefault;
        return Task.CompletedTask;
    }

    public Task UpdateStatusAsync(DistributionLevels level, Status status)
    {
        level.Status = status;
        return Task.CompletedTask;
    }
}
