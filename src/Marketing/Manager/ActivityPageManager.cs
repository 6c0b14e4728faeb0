/*
 * Builds and edits activity pages in memory only; nothing here saves. CreateAsync sets the site
 * and channel, then hands every content field to UpdateAsync, so create, update and copy assign
 * the same fields, and a new field added to UpdateAsync reaches all three. Site and channel are
 * set only at creation. Copying takes Status too, so a copy starts in the source page's status.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Makes, changes and copies activity pages; the caller saves them through IActivityPageRepository.
/// </summary>
public class ActivityPageManager : DomainService
{
    public async Task<ActivityPage> CreateAsync(string siteCode, string channelCode, string name, string thumb, string synopsis, string code,
        string config, int status, int type, int sort)
    {
        var page = new ActivityPage { SiteCode = siteCode, ChannelCode = channelCode };
        // UpdateAsync finishes synchronously, so this await never yields.
        await UpdateAsync(page, name, thumb, synopsis, code, config, status, type, sort);
        return page;
    }

    public Task UpdateAsync(ActivityPage page, string name, string thumb, string synopsis, string code, string config, int status, int type, int sort)
    {
        page.Name = name;
        page.Thumb = thumb;
        page.Synopsis = synopsis;
        page.Code = code;
        page.Config = config;
        page.Status = status;
        page.Type = type;
        page.Sort = sort;
        return Task.CompletedTask;
    }

    public Task UpdateStatus(ActivityPage page, int status)
    {
        page.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new page of the same site, channel and content.
    /// </summary>
    public Task<ActivityPage> CopyAsync(ActivityPage page) =>
        CreateAsync(page.SiteCode, page.ChannelCode, page.Name, page.Thumb, page.Synopsis, page.Code, page.Config, page.Status, page.Type, page.Sort);
}
