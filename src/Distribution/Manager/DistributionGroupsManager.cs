/*
 * Guards team names per site. Creation and renaming both first ask the groups repository whether
 * another team on the same site already has the name, and only then build or change the entity.
 * The query excludes the team's own id, so renaming a team to its current name passes. Nothing is
 * stored here.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Makes and renames salesperson teams; a team's name is unique on its site. The caller saves.
/// </summary>
public class DistributionGroupsManager : DomainService
{
    private readonly IDistributionGroupsRepository _groupsRepository;

    public DistributionGroupsManager(IDistributionGroupsRepository groupsRepository)
    {
        _groupsRepository = groupsRepository;
    }

    public async Task<DistributionGroups> CreateAsync(string siteCode, string name, string synopsis, string code, int sort, Status status)
    {
        // Passes Guid.Empty as the id to exclude because the new team has none yet.
        await CheckNameAsync(Guid.Empty, name, siteCode).ConfigureAwait(false);
        return new DistributionGroups { SiteCode = siteCode, Name = name, Synopsis = synopsis, Code = code, Sort = sort, Status = status };
    }

    public async Task SetName(DistributionGroups group, string name, string siteCode)
    {
        // Checked before assigning, so on a clash the group keeps its old name.
        await CheckNameAsync(group.Id, name, siteCode).ConfigureAwait(false);
        group.Name = name;
    }

    private async Task CheckNameAsync(Guid groupId, string name, string siteCode)
    {
        // Example: with North already on site A, creating North on site A throws, while on site B
        // it passes.
        if (await _groupsRepository.FindAsync(x => x.Id != groupId && x.SiteCode == siteCode && x.Name == name).ConfigureAwait(false) != null)
        {
            // nameof(name) gives the string "name" as the field reported.
            throw new DataAlreadyExistsErrorException(nameof(name));
        }
    }
}
