// Stand-in for the BaoFu real-time split-account refund client (a payment service, not rebuilt). It sends nothing
// and no money moves here: it keeps the refund applications it was given in a JSON file under the temp folder,
// Path.Combine(Path.GetTempPath(), "baofu-standin", "refunds.json") (loaded under a process lock at each call and saved
// after each change, so an application made in one process can be confirmed or cancelled in the next), keyed by the
// shop's refund trade id and by the refund order id it gives them, and answers from them. An application is
// accepted and pending; a confirmation of a known application answers "P" (processing), never "S" — only the
// payment service's refund notice, sent to the shop's split-refund callback, ever says "S" or "F"; a cancellation
// of a pending application cancels it; a confirmation or cancellation of an unknown application fails.
using System.Security.Cryptography;
using Newtonsoft.Json;
using QuaviNia.BaoFu.Payment.Dtos;

namespace QuaviNia.BaoFu.Payment
{
    public static class RealTimeIndependentAccountRefund
    {
        /// <summary>The refund status of an application the payment service has accepted and not finished.</summary>
        private const string Processing = "P";

        private static readonly object Lock = new();
        private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "baofu-standin", "refunds.json");
        private static readonly Dictionary<string, RefundApplication> ByRefundTradeId = new();
        private static readonly Dictionary<string, RefundApplication> ByRefundOrderId = new();

        /// <summary>
        /// Applies for a refund of a split payment: it needs the shop's refund trade id, the payment's trade number
        /// and a positive amount in cents. The answer carries the same refund trade id and the refund order id given
        /// to the application, status "P". Applying again with the same refund trade id answers the application
        /// already made, unless it differs in payment or amount or was cancelled.
        /// </summary>
        public static BaoFuRefundResponse<RealTimeIndependentAccountRefundApplyResponseDto> RefundApply(RealTimeIndependentAccountRefundApplyRequestDto request)
        {
            var missing = request == null ? "request"
                : string.IsNullOrEmpty(request.RefundTradeId) ? "RefundTradeId"
                : string.IsNullOrEmpty(request.OriginTradeNo) ? "OriginTradeNo"
                : request.RefundAmt <= 0 ? "RefundAmt"
                : null;
            if (missing != null)
            {
                return Fail<RealTimeIndependentAccountRefundApplyResponseDto>(missing + " is required.");
            }

            lock (Lock)
            {
                Load();
                if (ByRefundTradeId.TryGetValue(request.RefundTradeId, out var known))
                {
                    if (known.OriginTradeNo != request.OriginTradeNo || known.RefundAmt != request.RefundAmt)
                    {
                        return Fail<RealTimeIndependentAccountRefundApplyResponseDto>($"RefundTradeId {request.RefundTradeId} was applied for with another payment or amount.");
                    }

                    if (known.Cancelled)
                    {
                        return Fail<RealTimeIndependentAccountRefundApplyResponseDto>($"The refund application {request.RefundTradeId} was cancelled.");
                    }

                    return Ok(ApplyAnswer(known));
                }

                var application = new RefundApplication
                {
                    RefundTradeId = request.RefundTradeId,
                    RefundOrderId = "RF" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
                    OriginTradeNo = request.OriginTradeNo,
                    RefundAmt = request.RefundAmt,
                    RefundReason = request.RefundReason
                };
                ByRefundTradeId[application.RefundTradeId] = application;
                ByRefundOrderId[application.RefundOrderId] = application;
                Save();
                return Ok(ApplyAnswer(application));
            }
        }

        /// <summary>
        /// Confirms an application, found by its refund order id or refund trade id: the refund goes on to be made,
        /// so the answer is "P" with the application's ids and amount. An unknown or cancelled application fails.
        /// </summary>
        public static BaoFuRefundResponse<RealTimeIndependentAccountRefundConfirmResponseDto> RefundConfirm(RealTimeIndependentAccountRefundConfirmRequestDto request)
        {
            lock (Lock)
            {
                Load();
                var error = Find(request?.RefundTradeId, request?.RefundOrderId, out var application);
                if (error == null && application.Cancelled)
                {
                    error = $"The refund application {application.RefundTradeId} was cancelled.";
                }

                if (error != null)
                {
                    return Fail<RealTimeIndependentAccountRefundConfirmResponseDto>(error);
                }

                application.Confirmed = true;
                Save();
                return Ok(new RealTimeIndependentAccountRefundConfirmResponseDto
                {
                    RefundTradeId = application.RefundTradeId,
                    RefundOrderId = application.RefundOrderId,
                    RefundAmt = application.RefundAmt,
                    RefundStatus = Processing
                });
            }
        }

        /// <summary>
        /// Cancels an application, found by its refund order id or refund trade id: a pending (or already
        /// cancelled) one answers Result true; a confirmed one is being refunded and answers Result false with the
        /// reason. An unknown application fails.
        /// </summary>
        public static BaoFuRefundResponse<RealTimeIndependentAccountRefundCancelResponseDto> RefundCancel(RealTimeIndependentAccountRefundCancelRequestDto request)
        {
            lock (Lock)
            {
                Load();
                var error = Find(request?.RefundTradeId, request?.RefundOrderId, out var application);
                if (error != null)
                {
                    return Fail<RealTimeIndependentAccountRefundCancelResponseDto>(error);
                }

                if (application.Confirmed)
                {
                    return new BaoFuRefundResponse<RealTimeIndependentAccountRefundCancelResponseDto>
                    {
                        Success = true,
                        ErrorMsg = $"The refund application {application.RefundTradeId} was confirmed and is being refunded.",
                        Result = new RealTimeIndependentAccountRefundCancelResponseDto { Result = false }
                    };
                }

                application.Cancelled = true;
                Save();
                return Ok(new RealTimeIndependentAccountRefundCancelResponseDto { Result = true });
            }
        }

        /// <summary>Replaces the applications in memory with those in the state file (called under the lock).</summary>
        private static void Load()
        {
            ByRefundTradeId.Clear();
            ByRefundOrderId.Clear();
            var applications = File.Exists(StateFile) ? JsonConvert.DeserializeObject<List<RefundApplication>>(File.ReadAllText(StateFile)) : null;
            foreach (var application in applications ?? new List<RefundApplication>())
            {
                ByRefundTradeId[application.RefundTradeId] = application;
                ByRefundOrderId[application.RefundOrderId] = application;
            }
        }

        /// <summary>Writes the applications in memory to the state file (called under the lock).</summary>
        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, JsonConvert.SerializeObject(ByRefundTradeId.Values, Formatting.Indented));
        }

        /// <summary>Finds the application (called under the lock); the answer is the error, or null when found.</summary>
        private static string Find(string refundTradeId, string refundOrderId, out RefundApplication application)
        {
            application = null;
            if (string.IsNullOrEmpty(refundTradeId) && string.IsNullOrEmpty(refundOrderId))
            {
                return "RefundOrderId or RefundTradeId is required.";
            }

            if (!string.IsNullOrEmpty(refundOrderId))
            {
                if (!ByRefundOrderId.TryGetValue(refundOrderId, out application))
                {
                    return $"No refund application {refundOrderId}.";
                }

                if (!string.IsNullOrEmpty(refundTradeId) && application.RefundTradeId != refundTradeId)
                {
                    application = null;
                    return $"The refund application {refundOrderId} is not for RefundTradeId {refundTradeId}.";
                }

                return null;
            }

            return ByRefundTradeId.TryGetValue(refundTradeId, out application) ? null : $"No refund application {refundTradeId}.";
        }

        private static RealTimeIndependentAccountRefundApplyResponseDto ApplyAnswer(RefundApplication application) => new()
        {
            RefundTradeId = application.RefundTradeId,
            RefundOrderId = application.RefundOrderId,
            RefundAmt = application.RefundAmt,
            RefundStatus = Processing
        };

        private static BaoFuRefundResponse<T> Ok<T>(T result) => new() { Success = true, Result = result };

        private static BaoFuRefundResponse<T> Fail<T>(string errorMsg) => new() { Success = false, ErrorMsg = errorMsg };

        private sealed class RefundApplication
        {
            public string RefundTradeId { get; init; }

            public string RefundOrderId { get; init; }

            public string OriginTradeNo { get; init; }

            public int RefundAmt { get; init; }

            public string RefundReason { get; init; }

            public bool Confirmed { get; set; }

            public bool Cancelled { get; set; }
        }
    }

    /// <summary>The refund client's answer: Success false with ErrorMsg when the request was refused.</summary>
    public class BaoFuRefundResponse<T>
    {
        public bool Success { get; set; }

        public string ErrorMsg { get; set; }

        public T Result { get; set; }
    }
}

namespace QuaviNia.BaoFu.Payment.Dtos
{
    /// <summary>
    /// A refund of a split payment: the shop's refund trade id, the payment's trade number at the payment service,
    /// the amount in cents and the reason.
    /// </summary>
    public class RealTimeIndependentAccountRefundApplyRequestDto
    {
        public string RefundTradeId { get; set; }

        public string OriginTradeNo { get; set; }

        public int RefundAmt { get; set; }

        public string RefundReason { get; set; }
    }

    /// <summary>The accepted application: its ids, amount in cents and status (P while not finished).</summary>
    public class RealTimeIndependentAccountRefundApplyResponseDto
    {
        public string RefundTradeId { get; set; }

        public string RefundOrderId { get; set; }

        public int RefundAmt { get; set; }

        public string RefundStatus { get; set; }
    }

    /// <summary>The application to confirm, by the refund order id the payment service gave it or the shop's refund trade id.</summary>
    public class RealTimeIndependentAccountRefundConfirmRequestDto
    {
        public string RefundTradeId { get; set; }

        public string RefundOrderId { get; set; }
    }

    /// <summary>The confirmed application; RefundStatus is S (refunded), F (failed) or P (processing).</summary>
    public class RealTimeIndependentAccountRefundConfirmResponseDto
    {
        public string RefundTradeId { get; set; }

        public string RefundOrderId { get; set; }

        public int RefundAmt { get; set; }

        public string RefundStatus { get; set; }
    }

    /// <summary>The application to cancel, by the refund order id the payment service gave it or the shop's refund trade id.</summary>
    public class RealTimeIndependentAccountRefundCancelRequestDto
    {
        public string RefundTradeId { get; set; }

        public string RefundOrderId { get; set; }
    }

    /// <summary>Result is true when the application is cancelled.</summary>
    public class RealTimeIndependentAccountRefundCancelResponseDto
    {
        public bool Result { get; set; }
    }
}
