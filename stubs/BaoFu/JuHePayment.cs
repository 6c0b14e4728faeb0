// Stand-in for the BaoFu aggregated payment client (a payment service, not rebuilt). It sends nothing: a pay
// request is checked and answered with the WeChat pay fields a client would pay with, and no payment ever
// happens here; only the shop's pay callback, called with the payment service's notice, marks an order paid.
using System.Security.Cryptography;
using System.Text;
using QuaviNia.BaoFu.Payment.Dtos;

namespace QuaviNia.BaoFu.Payment
{
    public static class JuHePayment
    {
        /// <summary>
        /// Creates the pay request: it needs the out trade number, a positive amount, the time and the payer's
        /// sub app id and openid; the answer carries the same out trade number and a prepay id for WeChat.
        /// </summary>
        public static BaoFuResponse<UnifiedOrderCreateResponseDto> UnifiedOrderCreate(UnifiedOrderCreateRequestDto request)
        {
            var order = request?.UnifiedOrderCreateDto;
            var missing = order == null ? "UnifiedOrderCreateDto"
                : string.IsNullOrEmpty(order.OutTradeNo) ? "OutTradeNo"
                : order.TxnAmt <= 0 ? "TxnAmt"
                : string.IsNullOrEmpty(order.TxnTime) ? "TxnTime"
                : string.IsNullOrEmpty(order.PayExtend?.SubAppId) ? "PayExtend.SubAppId"
                : string.IsNullOrEmpty(order.PayExtend?.SubOpenid) ? "PayExtend.SubOpenid"
                : null;
            if (missing != null)
            {
                return new BaoFuResponse<UnifiedOrderCreateResponseDto> { Success = false, Message = missing + " is required." };
            }

            var prepayId = "wx" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(order.OutTradeNo + order.TxnTime)))[..28].ToLowerInvariant();
            var payData = new WcPayData
            {
                AppId = order.PayExtend.SubAppId,
                TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                NonceStr = Guid.NewGuid().ToString("N"),
                Package = "prepay_id=" + prepayId,
                SignType = "RSA"
            };
            payData.PaySign = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes($"{payData.AppId}\n{payData.TimeStamp}\n{payData.NonceStr}\n{payData.Package}\n")));
            return new BaoFuResponse<UnifiedOrderCreateResponseDto>
            {
                Success = true,
                Result = new UnifiedOrderCreateResponseDto
                {
                    OutTradeNo = order.OutTradeNo,
                    TxnState = "WAIT_PAY",
                    ChlRetParam = new ChlRetParam { WcPayData = payData },
                    ResponseParameter = System.Text.Json.JsonSerializer.Serialize(payData)
                }
            };
        }
    }

    public class BaoFuResponse<T>
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public T Result { get; set; }
    }
}

namespace QuaviNia.BaoFu.Payment.Dtos
{
    public class UnifiedOrderCreateRequestDto
    {
        public UnifiedOrderCreateDto UnifiedOrderCreateDto { get; set; } = new();
    }

    /// <summary>Amounts are in cents; TxnTime is yyyyMMddHHmmss.</summary>
    public class UnifiedOrderCreateDto
    {
        public string OutTradeNo { get; set; }

        public int TxnAmt { get; set; }

        public int TotalAmt { get; set; }

        public string TxnTime { get; set; }

        public PayExtend PayExtend { get; set; } = new();
    }

    public class PayExtend
    {
        public string SubAppId { get; set; }

        public string SubOpenid { get; set; }

        public string Body { get; set; }
    }

    public class UnifiedOrderCreateResponseDto
    {
        public string OutTradeNo { get; set; }

        /// <summary>WAIT_PAY until the payment service's notice says otherwise.</summary>
        public string TxnState { get; set; }

        public ChlRetParam ChlRetParam { get; set; }

        /// <summary>The pay fields as the client passes them on (JSON).</summary>
        public string ResponseParameter { get; set; }
    }

    public class ChlRetParam
    {
        public WcPayData WcPayData { get; set; }
    }

    /// <summary>What WeChat's JSAPI pay takes.</summary>
    public class WcPayData
    {
        public string AppId { get; set; }

        public string TimeStamp { get; set; }

        public string NonceStr { get; set; }

        public string Package { get; set; }

        public string SignType { get; set; }

        public string PaySign { get; set; }
    }
}
