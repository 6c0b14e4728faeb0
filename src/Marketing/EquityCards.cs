/*
 * Stores the definition of a member card as an ABP full-audited aggregate with a Guid key. Its
 * setter methods group the fields that one edit changes together, so acquisition, validity and
 * background are each written as one unit. Every setter stores the values as given, with no
 * checking or merging.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A member (equity) card; goods and SKUs carry their prices per card. How it is got (GetType: its price, points
/// and what was paid for it so far), how long it is valid (ValidityType, TimeUnit and ValidityCount or a fixed
/// period), its look, and Config (JSON) with its extra information and distribution shares.
/// </summary>
public class EquityCards : FullAuditedAggregateRoot<Guid>
{
    public string Name { get; set; }

    public string ICO { get; set; }

    public string Synopsis { get; set; }

    /// <summary>
    /// What activating the card costs.
    /// </summary>
    public decimal Price { get; set; }

    public string SiteCode { get; set; }

    public string Code { get; set; }

    public int Status { get; set; }

    public int Stock { get; set; }

    /// <summary>
    /// Declared with new, this int property hides object.GetType() on an EquityCards-typed
    /// reference; cast to object to get the runtime type.
    /// </summary>
    public new int GetType { get; set; }

    public int TotalPayCount { get; set; }

    /// <summary>
    /// TotalPayMoney is a decimal like Price, while TotalPayCount and TotalPoints are whole counts;
    /// SetGetType writes all three as a group.
    /// </summary>
    public decimal TotalPayMoney { get; set; }

    public int TotalPoints { get; set; }

    public int LimitCount { get; set; }

    public int ValidityType { get; set; }

    public int TimeUnit { get; set; }

    public int ValidityCount { get; set; }

    public DateTime? ValidityStartTime { get; set; }

    public DateTime? ValidityEndTime { get; set; }

    public string TargetUrl { get; set; }

    public string ServiceMobile { get; set; }

    public string BackGroundImage { get; set; }

    public int BackGroundType { get; set; }

    public string BackGroundColor { get; set; }

    public bool IsCanShared { get; set; }

    public bool IsDistribution { get; set; }

    public int Sort { get; set; }

    public string Config { get; set; }

    public string Agreement { get; set; }

    public void SetAgreement(string agreement) => Agreement = agreement;

    /// <summary>
    /// Writes all three background fields at once; a null or empty argument clears that field
    /// rather than keeping its old value.
    /// </summary>
    public void SetBackGround(int backGroundType, string backGroundColor, string backGroundImage)
    {
        BackGroundType = backGroundType;
        BackGroundColor = backGroundColor;
        BackGroundImage = backGroundImage;
    }

    /// <summary>
    /// Replaces the whole JSON string, so changing one part means writing the full document back.
    /// </summary>
    public void SetConfig(string config) => Config = config;

    public void SetIsCanShared(bool isCanShared) => IsCanShared = isCanShared;

    public void SetName(string name) => Name = name;

    public void SetServiceMobile(string serviceMobile) => ServiceMobile = serviceMobile;

    public void SetStatus(int status) => Status = status;

    public void SetStock(int stock) => Stock = stock;

    public void SetSynopsis(string synopsis) => Synopsis = synopsis;

    /// <summary>
    /// Overwrites all five acquisition fields at once, so a caller changing only the price must
    /// pass the current count, money and points back in.
    /// </summary>
    public void SetGetType(int getType, decimal price, int totalPayCount, decimal totalPayMoney, int totalPoints)
    {
        GetType = getType;
        Price = price;
        TotalPayCount = totalPayCount;
        TotalPayMoney = totalPayMoney;
        TotalPoints = totalPoints;
    }

    /// <summary>
    /// Replaces all five validity fields together; passing null for a date clears it.
    /// </summary>
    public void SetValidityType(int validityType, int timeUnit, int validityCount, DateTime? validityStartTime, DateTime? validityEndTime)
    {
        ValidityType = validityType;
        TimeUnit = timeUnit;
        ValidityCount = validityCount;
        ValidityStartTime = validityStartTime;
        ValidityEndTime = validityEndTime;
    }

    public void SetLimitCount(int limitCount) => LimitCount = limitCount;

    public void SetTargetUrl(string targetUrl) => TargetUrl = targetUrl;

    public void SetIsDistribution(bool isDistribution) => IsDistribution = isDistribution;

    public void SetSort(int sort) => Sort = sort;
}
