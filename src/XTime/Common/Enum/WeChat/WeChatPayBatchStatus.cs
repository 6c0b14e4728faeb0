namespace QuaviNia.XTime.Common.Enum.WeChat;

/// <summary>
/// The state of a WeChat Pay transfer batch. The upper-case names are WeChat's own status texts; each is an
/// alias of the member of the same meaning.
/// </summary>
public enum WeChatPayBatchStatus
{
    WaitingSubmission = 0,
    SubmittedFunds = 1,
    FundingInProgress = 2,
    ProcessingCompleted = 3,
    Closed = 4,

    WAIT_PAY = WaitingSubmission,
    ACCEPTED = SubmittedFunds,
    PROCESSING = FundingInProgress,
    FINISHED = ProcessingCompleted,
    CLOSED = Closed
}
