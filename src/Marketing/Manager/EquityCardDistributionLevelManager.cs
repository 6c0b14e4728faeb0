/*
 * Builds distributor levels and changes their fields one at a time, holding the levels repository
 * only for the name check. CreateAsync fills the simple fields, then runs SetName, which can
 * throw, before SetConfig serializes the config. IsDefault is set only at creation; no setter here
 * changes it. Most setters just assign and return a completed task.
 */
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing.Config;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes card distributor levels; a level's name is unique on its site and its config is kept as JSON.
/// The caller saves.
/// </summary>
public class EquityCardDistributionLevelManager : DomainService
{
    private readonly IEquityCardDistributionLevelsRepository _levelsRepository;

    public EquityCardDistributionLevelManager(IEquityCardDistributionLevelsRepository levelsRepository)
    {
        _levelsRepository = levelsRepository;
    }

    public async Task<EquityCardDistributionLevels> CreateAsync(string siteCode, string name, string synopsis, bool isDefault, string ico,
        string cardBackGroundColor, string cardBackGroundImage, DistributionLevelConfig config, int sort)
    {
        var level = new EquityCardDistributionLevels { SiteCode = siteCode, IsDefault = isDefault, Synopsis = synopsis, ICO = ico,
            CardBackGroundColor = cardBackGroundColor, CardBackGroundImage = cardBackGroundImage, Sort = sort };
        await SetName(level, name, siteCode).ConfigureAwait(false);
        await SetConfig(level, config).ConfigureAwait(false);
        return level;
    }

    /// <summary>
    /// Checks against the siteCode passed in, not level.SiteCode, so an update must pass the
    /// level's own site. Excluding level.Id lets a level keep its current name. Any other level on
    /// that site with the same name raises DataAlreadyExistsErrorException with "name".
    /// </summary>
    public async Task SetName(EquityCardDistributionLevels level, string name, string siteCode)
    {
        if (await _levelsRepository.FindAsync(x => x.Id != level.Id && x.SiteCode == siteCode && x.Name == name).ConfigureAwait(false) != null)
        {
            throw new DataAlreadyExistsErrorException(nameof(name));
        }

        level.Name = name;
    }

    public Task SetSynopsis(EquityCardDistributionLevels level, string synopsis)
    {
        level.Synopsis = synopsis;
        return Task.CompletedTask;
    }

    public Task SetICO(EquityCardDistributionLevels level, string ico)
    {
        level.ICO = ico;
        return Task.CompletedTask;
    }

    public Task SetCardBackGroundColor(EquityCardDistributionLevels level, string cardBackGroundColor)
    {
        level.CardBackGroundColor = cardBackGroundColor;
        return Task.CompletedTask;
    }

    public Task SetCardBackGroundImage(EquityCardDistributionLevels level, string cardBackGroundImage)
    {
        level.CardBackGroundImage = cardBackGroundImage;
        return Task.CompletedTask;
    }

    public Task SetSort(EquityCardDistributionLevels level, int sort)
    {
        level.Sort = sort;
        return Task.CompletedTask;
    }

    public Task SetConfig(EquityCardDistributionLevels level, DistributionLevelConfig config)
    {
        // Serializes with Newtonsoft's default settings; a null config is stored as the text null.
        level.Config = JsonConvert.SerializeObject(config);
        return Task.CompletedTask;
    }
}
