// Stand-in for the LinkedMall OpenAPI SDK: the client; it sends nothing and answers every call from a small local mall (catalogue file + state file per endpoint).
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using AlibabaCloud.SDK.Linkedmall20220531.StandIn;

namespace AlibabaCloud.SDK.Linkedmall20220531
{
    /// <summary>
    /// Answers like the supplier platform would, without a network: a missing AccessKeyId/AccessKeySecret gives
    /// StatusCode 400 with Code "InvalidAccessKeyId.NotFound"; a missing DistributorId gives 200 with Code
    /// "PARAM_ERROR"; a business refusal gives 200, Success false and a specific Code; a success gives 200,
    /// Success true, Code "0000". Every body carries a new RequestId. The state of the mall named by
    /// Config.Endpoint is kept in a JSON file under Path.GetTempPath()/linkedmall-standin/.
    /// </summary>
    public class Client
    {
        private readonly Config _config;
        private readonly StateStore _store;

        public Client(Config config)
        {
            ArgumentNullException.ThrowIfNull(config);
            if (string.IsNullOrWhiteSpace(config.Endpoint))
            {
                throw new ArgumentException("Config.Endpoint is required.", nameof(config));
            }

            _config = config;
            _store = new StateStore(config.Endpoint);
        }

        public Task<QueryChildDivisionCodeByIdResponse> QueryChildDivisionCodeByIdAsync(QueryChildDivisionCodeByIdRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, mall => mall.ChildDivisions(request));
            // Every method of this stub builds its answer synchronously and returns a Task that is
            // already complete, whereas the SDK awaits an HTTP round trip. Headers is never set,
            // so it stays null on every response, while the SDK fills it from the HTTP answer.
            return Task.FromResult(new QueryChildDivisionCodeByIdResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new QueryChildDivisionCodeByIdResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<RenderDistributionOrderResponse> RenderDistributionOrderAsync(RenderDistributionOrderRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.Render(state, request));
            return Task.FromResult(new RenderDistributionOrderResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new RenderDistributionOrderResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<ApplyCreateDistributionOrderResponse> ApplyCreateDistributionOrderAsync(ApplyCreateDistributionOrderRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.ApplyCreate(state, request));
            return Task.FromResult(new ApplyCreateDistributionOrderResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new ApplyCreateDistributionOrderResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<ConfirmDisburse4DistributionResponse> ConfirmDisburse4DistributionAsync(ConfirmDisburse4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.ConfirmDisburse(state, request));
            return Task.FromResult(new ConfirmDisburse4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new ConfirmDisburse4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                },
            });
        }

        public Task<InitApplyRefund4DistributionResponse> InitApplyRefund4DistributionAsync(InitApplyRefund4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.InitRefund(state, request));
            return Task.FromResult(new InitApplyRefund4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new InitApplyRefund4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<ApplyRefund4DistributionResponse> ApplyRefund4DistributionAsync(ApplyRefund4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.ApplyRefund(state, request));
            return Task.FromResult(new ApplyRefund4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new ApplyRefund4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<CancelRefund4DistributionResponse> CancelRefund4DistributionAsync(CancelRefund4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.CancelRefund(state, request));
            return Task.FromResult(new CancelRefund4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new CancelRefund4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<SubmitReturnGoodLogistics4DistributionResponse> SubmitReturnGoodLogistics4DistributionAsync(SubmitReturnGoodLogistics4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.SubmitReturnLogistics(state, request));
            return Task.FromResult(new SubmitReturnGoodLogistics4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new SubmitReturnGoodLogistics4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                },
            });
        }

        public Task<QueryOrderList4DistributionResponse> QueryOrderList4DistributionAsync(QueryOrderList4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.QueryOrders(state, request));
            return Task.FromResult(new QueryOrderList4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new QueryOrderList4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<QueryRefundApplicationDetail4DistributionResponse> QueryRefundApplicationDetail4DistributionAsync(QueryRefundApplicationDetail4DistributionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.RefundDetail(state, request));
            return Task.FromResult(new QueryRefundApplicationDetail4DistributionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new QueryRefundApplicationDetail4DistributionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<CancelDistributionTradeResponse> CancelDistributionTradeAsync(CancelDistributionTradeRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, true, (mall, state) => mall.CancelTrade(state, request));
            return Task.FromResult(new CancelDistributionTradeResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new CancelDistributionTradeResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                },
            });
        }

        public Task<QueryItemDetailWithDivisionResponse> QueryItemDetailWithDivisionAsync(QueryItemDetailWithDivisionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.ItemDetail(state, request));
            return Task.FromResult(new QueryItemDetailWithDivisionResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new QueryItemDetailWithDivisionResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        public Task<ListDistributionItemWithoutCacheResponse> ListDistributionItemWithoutCacheAsync(ListDistributionItemWithoutCacheRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, mall => mall.ListItems(request));
            return Task.FromResult(new ListDistributionItemWithoutCacheResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new ListDistributionItemWithoutCacheResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model?.Items,
                    TotalCount = outcome.Model?.TotalCount,
                },
            });
        }

        public Task<QueryDistributionBillDetailResponse> QueryDistributionBillDetailAsync(QueryDistributionBillDetailRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            var outcome = Run(request.DistributorId, false, (mall, state) => mall.BillDetail(state, request));
            return Task.FromResult(new QueryDistributionBillDetailResponse
            {
                StatusCode = outcome.StatusCode,
                Body = new QueryDistributionBillDetailResponseBody
                {
                    Success = outcome.Success,
                    Code = outcome.Code,
                    Message = outcome.Message,
                    RequestId = outcome.RequestId,
                    Model = outcome.Model,
                },
            });
        }

        /// <summary>A call that reads the catalogue only.</summary>
        private Outcome<T> Run<T>(string distributorId, Func<Mall, Outcome<T>> work)
        {
            return Admit<T>(distributorId) ?? work(new Mall(Catalogue.Instance));
        }

        /// <summary>A call on the mall's state; <paramref name="writes"/> saves the state after a success.</summary>
        private Outcome<T> Run<T>(string distributorId, bool writes, Func<Mall, MallState, Outcome<T>> work)
        {
            var refusal = Admit<T>(distributorId);
            if (refusal != null)
            {
                return refusal;
            }

            var mall = new Mall(Catalogue.Instance);
            return _store.Transact(writes, state => work(mall, state));
        }

        /// <summary>The checks before any business rule: the access key pair, then the distributor.</summary>
        private Outcome<T> Admit<T>(string distributorId)
        {
            // A missing key pair comes back as a normal response with StatusCode 400. The SDK
            // instead throws a TeaException for a 4xx answer, so a catch block written for that
            // exception is never reached with this stub, and callers see the failure only through
            // StatusCode.
            if (string.IsNullOrWhiteSpace(_config.AccessKeyId) || string.IsNullOrWhiteSpace(_config.AccessKeySecret))
            {
                return Outcome<T>.Denied("The AccessKeyId or AccessKeySecret of the client's Config is missing.");
            }

            if (string.IsNullOrWhiteSpace(distributorId))
            {
                return Outcome<T>.Fail("PARAM_ERROR", "DistributorId is required.");
            }

            return null;
        }
    }
}
