/*
 * Creates and edits group solitaires in memory. CreateAsync fixes the site, the distributor, the
 * Normal status and the creation time, then hands every editable field to UpdateAsync, so a new
 * solitaire and an edited one get those fields written the same way. The smaller methods each
 * change one field.
 */
using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes and changes group solitaires; the caller saves them through IGroupSolitaireRepository.
/// </summary>
public class GroupSolitaireManager : DomainService
{
    /// <summary>
    /// A new group solitaire of the distributor, in the Normal state.
    /// </summary>
    public async Task<GroupSolitaire> CreateAsync(string siteCode, string title, string synopsis, string images, DateTime startTime, DateTime endTime,
        Guid distributionUserId, bool isPublic)
    {
        // CreateTime is local server time; Status starts as Normal and afterwards changes only
        // through UpdateStatusAsync.
        var groupSolitaire = new GroupSolitaire { SiteCode = siteCode, DistributionUserId = distributionUserId, Status = Status.Normal, CreateTime = DateTime.Now };
        await UpdateAsync(groupSolitaire, title, synopsis, images, startTime, endTime, isPublic);
        return groupSolitaire;
    }

    /// <summary>
    /// Leaves SiteCode, DistributionUserId, Status and VisitCount untouched, and does not compare
    /// the start and end times.
    /// </summary>
    public Task UpdateAsync(GroupSolitaire groupSolitaire, string title, string synopsis, string images, DateTime startTime, DateTime endTime, bool isPublic)
    {
        groupSolitaire.Title = title;
        groupSolitaire.Synopsis = synopsis;
        groupSolitaire.Images = images;
        groupSolitaire.StartTime = startTime;
        groupSolitaire.EndTime = endTime;
        groupSolitaire.IsPublic = isPublic;
        return Task.CompletedTask;
    }

    public Task UpdateIsPublicAsync(GroupSolitaire groupSolitaire, bool isPublic)
    {
        groupSolitaire.IsPublic = isPublic;
        return Task.CompletedTask;
    }

    /// <summary>
    /// One more visit.
    /// </summary>
    public Task UpdateVisitCountAsync(GroupSolitaire groupSolitaire)
    {
        // Adds exactly one to the count already on the entity, so 41 becomes 42.
        groupSolitaire.VisitCount += 1;
        return Task.CompletedTask;
    }

    public Task UpdateStatusAsync(GroupSolitaire groupSolitaire, Status status)
    {
        groupSolitaire.Status = status;
        return Task.CompletedTask;
    }
}
