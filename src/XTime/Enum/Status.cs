namespace QuaviNia.XTime.Enum;

/// <summary>
/// The switch of a record under the names the code uses: a promotion or config is drafted (Pending), shown and
/// running in its time (Display), or closed.
/// </summary>
public enum Status
{
    Pending = 0,

    Display = 1,

    Close = 2,

    /// <summary>Done (a group solitaire whose sale is over and released).</summary>
    Completed = 3,

    /// <summary>A deleted promotion (the older admin's name).</summary>
    DELETED = 4,

    Available = Display,

    Normal = Display,

    /// <summary>Not shown yet (a review waiting for the shop).</summary>
    NotShow = Pending,

    Disabled = Close,

    Enabled = Display,

    ENABLE = Display,

    Default = Display,

    启用 = Display,

    撤销 = Close,

    /// <summary>A points-mall activity in force (the admin's name) or released (the storefront's).</summary>
    NOMAL = Display,

    Released = Display,

    /// <summary>A revoked points-mall activity (the admin's name; the storefront reads it as Actived).</summary>
    REVOKE = Close,

    Actived = Close
}

/// <summary>
/// Whether a record of the older models is deleted.
/// </summary>
public enum DataStatus
{
    Normal = 0,

    Delete = 1
}
