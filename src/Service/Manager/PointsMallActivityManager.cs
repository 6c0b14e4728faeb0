/*
 * Creates and edits points-mall activities in memory; nothing is saved here. CreateAsync sets only
 * the site code and creation time itself and hands every other field to UpdateAsync, so new and
 * edited activities get those fields set the same way.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Service.Manager;

/// <summary>
/// Makes and changes points-mall activities; the caller saves.
/// </summary>
public class PointsMallActivityManager : DomainService
{
    public async Task<PointsMallActivity> CreateAsync(string siteCode, string name, DateTime startTime, DateTime endTime, bool isDirectBuy, int limitCount, XTime.Enum.Status status)
    {
        // CreateTime uses the server's local time from DateTime.Now, not UTC.
        var activity = new PointsMallActivity { SiteCode = siteCode, CreateTime = DateTime.Now };
        await UpdateAsync(activity, name, startTime, endTime, isDirectBuy, limitCount, status).ConfigureAwait(false);
        return activity;
    }

    /// <summary>
    /// Takes the values as given: nothing checks that startTime comes before endTime or that
    /// limitCount is positive.
    /// </summary>
    public Task UpdateAsync(PointsMallActivity activity, string name, DateTime startTime, DateTime endTime, bool isDirectBuy, int limitCount, XTime.Enum.Status status)
    {
        activity.Name = name;
        activity.StartTime = startTime;
        activity.EndTime = endTime;
        activity.IsDirectBuy = isDirectBuy;
        activity.LimitCount = limitCount;
        activity.Status = status;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only the status, leaving name, period and limit as they are; nothing ties the new
    /// status to StartTime or EndTime.
    /// </summary>
    public Task UpdateStatus(PointsMallActivity activity, XTime.Enum.Status status)
    {
        activity.Status = status;
        return Task.CompletedTask;
    }
}
