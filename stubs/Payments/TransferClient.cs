// Stand-in for the Alipay and WeChat Pay transfer services (outside payment services, not rebuilt). It sends
// nothing: every transfer is answered "not transferred" unless a test's own call accepts them, and each request
// is kept so that a caller can see what would have been sent.
using System.Collections.Concurrent;

namespace Payments.Transfer
{
    public class TransferRequest
    {
        public string Channel { get; set; }
        public string OrderNo { get; set; }
        public string Payee { get; set; }
        public string Account { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>Code 1 means accepted; otherwise Message and SkSubCode say why not.</summary>
    public class TransferResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string SkSubCode { get; set; }
    }

    public interface ITransferClient
    {
        Task<TransferResult> TransferAsync(TransferRequest request);
    }

    public class StandInTransferClient : ITransferClient
    {
        private volatile bool _accepts;

        public ConcurrentQueue<TransferRequest> Requests { get; } = new();

        /// <summary>For tests only: makes later transfers answer accepted (true) or not transferred (false).</summary>
        public void AcceptTransfers(bool accepts) => _accepts = accepts;

        public Task<TransferResult> TransferAsync(TransferRequest request)
        {
            Requests.Enqueue(request);
            return Task.FromResult(_accepts
                ? new TransferResult { Code = 1, Message = "accepted" }
                : new TransferResult { Code = 0, Message = $"{request.Channel} transfer not made: payment stand-in", SkSubCode = "STAND_IN" });
        }
    }
}
