namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Member is the kind of a user's points record; Plus and Minus select gains or losses when paging them.
/// </summary>
public enum UserPointType
{
    Member = 1,
    Plus = 2,
    Minus = 3
}
