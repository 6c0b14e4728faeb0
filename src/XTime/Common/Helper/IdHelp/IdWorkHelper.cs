namespace QuaviNia.XTime.Common.Helper.IdHelp;

/// <summary>
/// Snowflake ids (milliseconds since 2020-01-01 UTC, a worker number, a sequence within the millisecond) and the business numbers made from them.
/// </summary>
public sealed class IdWorkHelper
{
    private const int WorkerIdBits = 10;
    private const int SequenceBits = 12;
    private const long MaxWorkerId = (1L << WorkerIdBits) - 1;
    private const long SequenceMask = (1L << SequenceBits) - 1;
    private static readonly DateTimeOffset Epoch = new(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);

    // One generator per process, so that every Create() draws from the same sequence; the worker number comes
    // from the process id, so that processes running side by side draw different ids.
    private static readonly IdWorkHelper Instance = new(Environment.ProcessId & MaxWorkerId);

    private readonly object _lock = new();
    private readonly long _workerId;
    private long _lastTimestamp = -1;
    private long _sequence;

    private IdWorkHelper(long workerId)
    {
        _workerId = workerId;
    }

    public static IdWorkHelper Create() => Instance;

    /// <summary>
    /// The next id, greater than every id this process drew before: when the clock goes back, or the 4096 ids of
    /// a millisecond are spent, the id counts on from the last millisecond used.
    /// </summary>
    public long NextId()
    {
        lock (_lock)
        {
            var timestamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - Epoch.ToUnixTimeMilliseconds(), _lastTimestamp);
            if (timestamp == _lastTimestamp)
            {
                _sequence = (_sequence + 1) & SequenceMask;
                if (_sequence == 0)
                {
                    timestamp++;
                }
            }
            else
            {
                _sequence = 0;
            }

            _lastTimestamp = timestamp;
            return (timestamp << (WorkerIdBits + SequenceBits)) | (_workerId << SequenceBits) | _sequence;
        }
    }

    /// <summary>
    /// A business number (refund numbers and the like) in the shop's serial form: the id, the local time to the
    /// millisecond and six random digits.
    /// </summary>
    /// <summary>A payment's out-trade number for the order number: the number and a new id.</summary>
    public static string CreateOutTradeNumber(string orderNo) => orderNo + Create().NextId();

    public static string CreateBusinessNo(string id)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        return Util.Tools.getId(id);
    }
}
