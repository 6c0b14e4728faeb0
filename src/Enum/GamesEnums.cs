namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// A tab of group solitaires. The admin's names and the distributor's name the same tabs; Release is a finished one.
/// </summary>
public enum GroupSolitaireType
{
    /// <summary>Public and in its time.</summary>
    Ongoing = 1,

    /// <summary>Public, to come.</summary>
    NotBegun = 2,

    /// <summary>Public, over.</summary>
    End = 3,

    /// <summary>Not published.</summary>
    Hidden = 4,

    /// <summary>Revoked by the admin.</summary>
    Revoked = 5,

    /// <summary>Public and completed.</summary>
    Release = 6,

    InProgress = Ongoing,

    WillStart = NotBegun,

    AlreadyOver = End,

    ToBepublished = Hidden
}

/// <summary>
/// A tab of lottery games.
/// </summary>
public enum ProbabilityGamesType
{
    进行中 = 1,

    未开始 = 2,

    已结束 = 3,

    已撤销 = 4,

    /// <summary>The points-mall admin's and storefront's names of the same tabs.</summary>
    active = 进行中,

    Ongoing = 进行中,

    unstart = 未开始,

    NotStarted = 未开始,

    Ended = 已结束,

    Expired = 已结束,

    revoke = 已撤销,

    End = 已撤销
}

/// <summary>
/// The period a player's play limit (JoinLimitTime) counts in.
/// </summary>
public enum ProbabilityGamesJoinType
{
    Day = 1
}

/// <summary>
/// What a lottery prize gives.
/// </summary>
public enum PrizeType
{
    /// <summary>Nothing: "thanks for playing".</summary>
    谢谢参与 = 1,

    /// <summary>Points (PointCount).</summary>
    积分 = 2,

    /// <summary>Money into the capital account (Capital).</summary>
    余额 = 3,

    /// <summary>A coupon (RelateId, RelatedName).</summary>
    优惠券 = 4,

    /// <summary>A goods to ship (RelateId is its SKU), ordered at no cost.</summary>
    RealPrize = 5,

    /// <summary>A virtual goods (RelateId is its SKU), ordered at no cost.</summary>
    VirtualPrize = 6
}

/// <summary>
/// Whether a won prize has been taken.
/// </summary>
public enum PrizeReceiveStatus
{
    待领取 = 1,

    已领取 = 2,

    Received = 已领取
}

/// <summary>
/// Whether a lottery record won.
/// </summary>
public enum IsWin
{
    否 = 0,

    是 = 1
}
