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

    Available = Display
}

/// <summary>
/// Whether a record of the older models is deleted.
/// </summary>
public enum DataStatus
{
    Normal = 0,

    Delete = 1
}
