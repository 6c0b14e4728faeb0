/*
 * Wraps the LinkedMall SDK Client for the shop. Each public method starts one SDK request and
 * hands the running task to CallAsync, which awaits it, logs, checks the reply and returns the
 * response body as dynamic. The methods then return the body whole, pick its Model, or turn
 * Success into a bool; the declared return type is reached by runtime conversion of that dynamic
 * value. Construction goes only through Create, and each instance reads its credentials and
 * endpoint once.
 */
using AlibabaCloud.SDK.Linkedmall20220531;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaviNia.XTime.Common.Helper;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// LinkedMall sdk, the shop's side: the calls the customer-side service makes. Built like the admin wrapper
/// (LinkedMall.Admin.LinkedMall): a client per instance from configuration, request and response logged, and
/// anything but HTTP 200 with Success and Code "0000" thrown as an exception whose inner one says why.
/// </summary>
public class LinkedMall
{
    /// <summary>
    /// One SDK client per wrapper instance, configured in the constructor and never replaced.
    /// </summary>
    private readonly Client _client;
    private readonly ILogger _logger;

    /// <summary>
    /// The only way to get an instance, since the constructor is private; each call builds a new
    /// client.
    /// </summary>
    public static LinkedMall Create(ILogger logger)
    {
        return new LinkedMall(logger);
    }

    private LinkedMall(ILogger logger)
    {
        // Key, secret and endpoint are read from configuration at this moment, so later
        // configuration changes reach only wrappers created afterwards.
        _client = new Client(new AlibabaCloud.OpenApiClient.Models.Config
        {
            AccessKeyId = ConfigHelper.Configuration["LinkedMallConfig:AccessKeyId"],
            AccessKeySecret = ConfigHelper.Configuration["LinkedMallConfig:AccessKeySecret"],
            Endpoint = ConfigHelper.Configuration["LinkedMallConfig:Endpoint"],
        });
        _logger = logger;
    }

    /// <summary>查询子地域</summary>
    public async Task<QueryChildDivisionCodeByIdResponseBody> QueryChildDivisionCodeByIdAsync(QueryChildDivisionCodeByIdRequest request) =>
        await CallAsync(nameof(QueryChildDivisionCodeByIdAsync), "查询子地域", request, _client.QueryChildDivisionCodeByIdAsync(request)).ConfigureAwait(false);

    /// <summary>分销采购订单渲染</summary>
    public async Task<RenderDistributionOrderResponseBody.RenderDistributionOrderResponseBodyModel> RenderDistributionOrderAsync(RenderDistributionOrderRequest request) =>
        (await CallAsync(nameof(RenderDistributionOrderAsync), "分销采购订单渲染", request, _client.RenderDistributionOrderAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>分销采购订单创建，返回分销交易号</summary>
    public async Task<string> ApplyCreateDistributionOrderAsync(ApplyCreateDistributionOrderRequest request) =>
        (await CallAsync(nameof(ApplyCreateDistributionOrderAsync), "分销采购订单创建", request, _client.ApplyCreateDistributionOrderAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>分销采购订单确认收货</summary>
    public async Task<bool> ConfirmDisburse4Distribution(ConfirmDisburse4DistributionRequest request) =>
        (await CallAsync(nameof(ConfirmDisburse4Distribution), "分销采购订单确认收货", request, _client.ConfirmDisburse4DistributionAsync(request)).ConfigureAwait(false)).Success == true;

    /// <summary>分销采购订单退款申请初始化</summary>
    public async Task<InitApplyRefund4DistributionResponseBody.InitApplyRefund4DistributionResponseBodyModel> InitApplyRefund4Distribution(InitApplyRefund4DistributionRequest request) =>
        (await CallAsync(nameof(InitApplyRefund4Distribution), "分销采购订单退款申请初始化", request, _client.InitApplyRefund4DistributionAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>申请分销采购订单退款</summary>
    public async Task<ApplyRefund4DistributionResponseBody.ApplyRefund4DistributionResponseBodyModel> ApplyRefund4Distribution(ApplyRefund4DistributionRequest request) =>
        (await CallAsync(nameof(ApplyRefund4Distribution), "申请分销采购订单退款", request, _client.ApplyRefund4DistributionAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>取消分销采购订单退款申请</summary>
    public async Task<CancelRefund4DistributionResponseBody.CancelRefund4DistributionResponseBodyModel> CancelRefund4Distribution(CancelRefund4DistributionRequest request) =>
        (await CallAsync(nameof(CancelRefund4Distribution), "取消分销采购订单退款申请", request, _client.CancelRefund4DistributionAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>提交分销采购订单退货物流信息</summary>
    public async Task<bool> SubmitReturnGoodLogistics4Distribution(SubmitReturnGoodLogistics4DistributionRequest request) =>
        (await CallAsync(nameof(SubmitReturnGoodLogistics4Distribution), "提交分销采购订单退货物流信息", request, _client.SubmitReturnGoodLogistics4DistributionAsync(request)).ConfigureAwait(false)).Success == true;

    /// <summary>查询分销采购订单列表</summary>
    public async Task<QueryOrderList4DistributionResponseBody.QueryOrderList4DistributionResponseBodyModel> QueryOrderList4Distribution(QueryOrderList4DistributionRequest request) =>
        (await CallAsync(nameof(QueryOrderList4Distribution), "查询分销采购订单列表", request, _client.QueryOrderList4DistributionAsync(request)).ConfigureAwait(false)).Model;

    /// <summary>
    /// Awaits the call, logs request and response, and gives the response body when the mall accepted it.
    /// </summary>
    private async Task<dynamic> CallAsync<TResponse>(string name, string title, object request, Task<TResponse> call)
    {
        // Every exception in the try is caught and rethrown wrapped with the title, including the
        // ones thrown below for a bad reply and runtime binding errors from the dynamic member
        // reads.
        try
        {
            // The caller already started the request when it built the task; awaiting here only
            // collects the result. Assigning to dynamic lets one method read StatusCode and Body
            // from every SDK response type.
            dynamic data = await call.ConfigureAwait(false);
            // Logging happens before the checks, so refused replies are logged too. A call that
            // throws while awaited is never logged here, and a null reply logs an empty response.
            _logger.LogInformation($"-----App：{name}，{title}，Request：{JsonConvert.SerializeObject(request)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))}！");
            if (data == null)
            {
                throw new Exception($"{title}无数据！");
            }
            // A reply with any status other than 200 throws without reading Body.
            if (data.StatusCode != 200)
            {
                throw new Exception($"{title}错误！");
            }
            // The || stops at the first failing test, so a null Body is never dereferenced; a null
            // Success counts as failure because null != true.
            if (data.Body == null || data.Body.Success != true || data.Body.Code != "0000")
            {
                throw new Exception($"{title}错误，错误信息：{data.Body?.Message}！");
            }
            // Reaching this line means Success is true and Code matched, so the callers that map
            // the body to Success == true always get true; failures arrive only as exceptions.
            return data.Body;
        }
        catch (Exception e)
        {
            throw new Exception($"{title}异常！", e);
        }
    }
}
