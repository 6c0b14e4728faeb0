/*
 * Wraps the Alibaba Cloud LinkedMall client and also verifies signed notifications. The static
 * members handle verification: Verify flattens a notification dictionary into sorted key=value
 * text, then passes that text and the signature to VerifySignature. VerifySignature checks an RSA
 * PKCS#1 SHA-256 signature using the configured public key, which RSAPublicKeyJava2DotNet converts
 * into .NET's XML key form. Instances are created only through Create, which builds a client from
 * the configured credentials and endpoint. Each API method awaits one client call and logs the
 * request and response as JSON. It returns the body or its model only when the status is 200 and
 * the body reports success; otherwise it throws, and every failure is wrapped in an outer
 * Exception.
 */
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Linkedmall20220531;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using QuaviNia.XTime.Common.Helper;

namespace QuaviNia.XTime.Shop.LinkedMall.Admin
{
    /// <summary>
    /// LinkedMall sdk
    /// </summary>
    public class LinkedMall
    {
        //签名方式
        private static string SIGNATURE_ALGORITHM = ConfigHelper.Configuration["LinkedMallConfig:SIGNATURE_ALGORITHM"];
        //密钥生成算法
        private static string KEY_ALGORITHM = ConfigHelper.Configuration["LinkedMallConfig:KEY_ALGORITHM"];
        //密钥
        private static string PUBLIC_KEY = ConfigHelper.Configuration["LinkedMallConfig:PUBLIC_KEY"];
        /// <summary>
        /// Built once in the private constructor and shared by every API call made on this
        /// instance.
        /// </summary>
        private readonly Client _client = null;
        private readonly ILogger _logger;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static LinkedMall Create(ILogger logger)
        {
            // This is the only way to get an instance because the constructor is private; each
            // call builds a new client.
            return new LinkedMall(logger);
        }
        private LinkedMall(ILogger logger)
        {
            // The access key pair and the endpoint all come from the LinkedMallConfig
            // configuration section.
            AlibabaCloud.OpenApiClient.Models.Config config = new AlibabaCloud.OpenApiClient.Models.Config
            {
                AccessKeyId = ConfigHelper.Configuration["LinkedMallConfig:AccessKeyId"],
                AccessKeySecret = ConfigHelper.Configuration["LinkedMallConfig:AccessKeySecret"],
                Endpoint = ConfigHelper.Configuration["LinkedMallConfig:Endpoint"],
            };
            _client = new Client(config);
            _logger = logger;
        }
        /// <summary>
        /// 验签
        /// </summary>
        public static bool Verify(Dictionary<string, object> dic)
        {
            bool checkResult = false;
            try
            {
                // The caller's dictionary is changed in place: the signature entry, the method
                // entry and null-valued entries are removed. If there is no signature entry,
                // signature stays null and the later ToString call fails, which surfaces as the
                // wrapped exception.
                dic.TryGetValue("signature", out object signature);
                dic.Remove("signature");
                dic.Remove("signatureMethod");
                // Null values are dropped so that they neither appear in the signed text nor break
                // the ToString call below.
                foreach (KeyValuePair<string, object> keyValue in dic)
                {
                    if (keyValue.Value == null)
                    {
                        _ = dic.Remove(keyValue.Key);
                    }
                }

                string text = string.Empty;
                // Builds the signed text: keys sorted with the ordinal comparer,
                // values via ToString, no URL encoding. Example: {b=2, a=1} gives "a=1&b=2".
                Dictionary<string, string> valuesMap = dic.OrderBy(o => o.Key, StringComparer.Ordinal).ToDictionary(o => o.Key, p => p.Value.ToString());
                foreach (KeyValuePair<string, string> keyValuePair in valuesMap)
                {
                    // An empty value still contributes "key=", because only null values were
                    // removed earlier.
                    text += (string.IsNullOrEmpty(text) ? "" : "&") + keyValuePair.Key + "=" + keyValuePair.Value;
                }
                // VerifySignature makes the decision; this method only builds the text it checks.
                checkResult = VerifySignature(text, signature.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed signature reported by VerifySignature,
                // reaches the caller as an exception rather than false; false means only that a
                // well-formed signature did not match.
                throw new Exception("分销业务通知验签异常！", ex);
            }
            return checkResult;
        }

        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="text">待验签的文本。</param>
        /// <param name="sign">签名值，使用 Base64 编码。</param>
        public static bool VerifySignature(string text, string sign)
        {
            bool result = false;
            try
            {
                using RSACryptoServiceProvider rsacryptoServiceProvider = new RSACryptoServiceProvider();
                // The public key is parsed from configuration again on every call.
                rsacryptoServiceProvider.FromXmlString(RSAPublicKeyJava2DotNet());
                // Invalid Base64 throws FormatException here; it is wrapped below and wrapped a
                // second time when the call comes through Verify.
                byte[] rgbSignature = Convert.FromBase64String(sign);
                SHA256Managed shA256Managed = new SHA256Managed();
                RSAPKCS1SignatureDeformatter rsapkcs1SignatureDeformatter = new RSAPKCS1SignatureDeformatter(rsacryptoServiceProvider);
                // The hash algorithm set here must match the SHA-256 digest computed next, and the
                // text is encoded as UTF-8 before hashing, so the signer must use the same
                // encoding.
                rsapkcs1SignatureDeformatter.SetHashAlgorithm("SHA256");
                byte[] rgbHash = shA256Managed.ComputeHash(Encoding.UTF8.GetBytes(text));
                // A mismatch returns false without throwing.
                result = rsapkcs1SignatureDeformatter.VerifySignature(rgbHash, rgbSignature);
            }
            catch (Exception ex)
            {
                throw new Exception("验签失败！", ex);
            }
            return result;
        }
        /// <summary>
        /// 获取公钥验签用
        /// </summary>
        public static string RSAPublicKeyJava2DotNet()
        {
            // PUBLIC_KEY must be Base64 of a DER-encoded X.509 SubjectPublicKeyInfo, which
            // PublicKeyFactory parses; the cast throws if the key is not RSA.
            RsaKeyParameters rsakeyParameters = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(PUBLIC_KEY));
            // ToByteArrayUnsigned drops any leading sign byte and yields the big-endian magnitude
            // that the XML form expects; for example, exponent 65537 becomes bytes 01 00 01,
            // written as AQAB.
            return $"<RSAKeyValue><Modulus>{Convert.ToBase64String(rsakeyParameters.Modulus.ToByteArrayUnsigned())}</Modulus><Exponent>{Convert.ToBase64String(rsakeyParameters.Exponent.ToByteArrayUnsigned())}</Exponent></RSAKeyValue>";
        }
        /// <summary>
        /// 查询分销采购订单退款申请
        /// </summary>
        /// <param name="queryRefundApplicationDetail4DistributionRequest"></param>
        /// <returns></returns>
        public async Task<QueryRefundApplicationDetail4DistributionResponseBody.QueryRefundApplicationDetail4DistributionResponseBodyModel> QueryRefundApplicationDetail4Distribution(QueryRefundApplicationDetail4DistributionRequest queryRefundApplicationDetail4DistributionRequest)
        {
            try
            {
                var data = await _client.QueryRefundApplicationDetail4DistributionAsync(queryRefundApplicationDetail4DistributionRequest).ConfigureAwait(false);
                // The log line is written before the null check, so a null response is still
                // logged, with empty response text.
                _logger.LogInformation($"-----Admin：QueryRefundApplicationDetail4Distribution，查询分销采购订单退款申请，Request：{JsonConvert.SerializeObject(queryRefundApplicationDetail4DistributionRequest)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))}！");
                if (data == null)
                {
                    throw new Exception("查询分销采购订单退款申请无数据！");
                }
                // Only HTTP status 200 goes on to the body checks; any other status falls through
                // to the generic error below.
                if (data.StatusCode == 200)
                {
                    // Success only needs to hold a value, whether true or false; the code "0000"
                    // is what marks the call as successful.
                    if (data.Body != null && data.Body.Success.HasValue && data.Body.Code == "0000")
                    {
                        return data.Body.Model;
                    }
                    throw new Exception("查询分销采购订单退款申请错误，错误信息：" + data?.Body?.Message + "！");
                }
                throw new Exception("查询分销采购订单退款申请错误！");
            }
            catch (Exception e)
            {
                // Every exception, including the ones thrown just above, becomes the
                // InnerException of this one, so the specific reason is found on the inner
                // exception.
                throw new Exception("查询分销采购订单退款申请异常！", e);
            }
        }
        /// <summary>
        /// 取消分销交易
        /// </summary>
        /// <param name="cancelDistributionTradeRequest"></param>
        /// <returns></returns>
        public async Task<bool> CancelDistributionTrade(CancelDistributionTradeRequest cancelDistributionTradeRequest)
        {
            try
            {
                var data = await _client.CancelDistributionTradeAsync(cancelDistributionTradeRequest).ConfigureAwait(false);
                _logger.LogInformation($"-----Admin：CancelDistributionTrade，取消分销交易，Request：{JsonConvert.SerializeObject(cancelDistributionTradeRequest)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))}！");
                if (data == null)
                {
                    throw new Exception("取消分销交易无数据！");
                }
                // Same rule as the other calls: status 200, a non-null body, Success holding a
                // value, and code "0000".
                if (data.StatusCode == 200)
                {
                    if (data.Body != null && data.Body.Success.HasValue && data.Body.Code == "0000")
                    {
                        // Failures throw instead of returning, so this method never returns false.
                        return true;
                    }
                    throw new Exception("取消分销交易错误，错误信息：" + data?.Body?.Message + "！");
                }
                throw new Exception("取消分销交易错误！");
            }
            catch (Exception e)
            {
                throw new Exception("取消分销交易异常！", e);
            }
        }
        /// <summary>
        /// 查询商品详情接口(支持区域库存)
        /// </summary>
        /// <param name="queryItemDetailWithDivisionRequest"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<QueryItemDetailWithDivisionResponseBody.QueryItemDetailWithDivisionResponseBodyModel> QueryItemDetailWithDivision(QueryItemDetailWithDivisionRequest queryItemDetailWithDivisionRequest)
        {
            try
            {
                var data = await _client.QueryItemDetailWithDivisionAsync(queryItemDetailWithDivisionRequest).ConfigureAwait(false);
                _logger.LogInformation($"-----Admin：QueryItemDetailWithDivision，查询商品详情接口(支持区域库存)，Request：{JsonConvert.SerializeObject(queryItemDetailWithDivisionRequest)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))}！");
                if (data == null)
                {
                    throw new Exception("查询商品详情接口（支持区域库存）无数据！");
                }
                if (data.StatusCode == 200)
                {
                    // Uses the same success rule as the refund query: Success holding a value plus
                    // code "0000".
                    if (data.Body != null && data.Body.Success.HasValue && data.Body.Code == "0000")
                    {
                        return data.Body.Model;
                    }
                    throw new Exception("查询商品详情接口（支持区域库存）错误，错误信息：" + data?.Body?.Message + "！");
                }
                throw new Exception("查询商品详情接口（支持区域库存）错误！");
            }
            catch (Exception e)
            {
                throw new Exception("查询商品详情接口（支持区域库存）异常！", e);
            }
        }
        /// <summary>
        /// 查询商品列表
        /// </summary>
        /// <param name="listDistributionItemWithoutCacheRequest"></param>
        /// <returns></returns>
        public async Task<ListDistributionItemWithoutCacheResponseBody> ListDistributionItemWithoutCacheAsync(ListDistributionItemWithoutCacheRequest listDistributionItemWithoutCacheRequest)
        {
            try
            {
                var data = await _client.ListDistributionItemWithoutCacheAsync(listDistributionItemWithoutCacheRequest).ConfigureAwait(false);
                _logger.LogInformation($"-----Admin：ListDistributionItemWithoutCacheAsync，查询商品列表，Request：{JsonConvert.SerializeObject(listDistributionItemWithoutCacheRequest)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))} ！");
                if (data == null)
                {
                    throw new Exception("查询商品列表无数据！");
                }
                if (data.StatusCode == 200)
                {
                    // Here Success must be true and Code is not checked, and the whole body is
                    // returned rather than its Model.
                    if (data.Body != null && data.Body.Success == true)
                    {
                        return data.Body;
                    }
                    throw new Exception("查询商品列表错误，错误信息：" + data?.Body?.Message + "！");
                }
                throw new Exception("查询商品列表错误！");
            }
            catch (Exception e)
            {
                throw new Exception("查询商品列表异常！", e);
            }
        }
        /// <summary>
        /// 账单明细查询
        /// </summary>
        /// <param name="queryDistributionBillDetailRequest"></param>
        /// <returns></returns>
        public async Task<QueryDistributionBillDetailResponseBody.QueryDistributionBillDetailResponseBodyModel> QueryDistributionBillDetail(QueryDistributionBillDetailRequest queryDistributionBillDetailRequest)
        {
            try
            {
                var data = await _client.QueryDistributionBillDetailAsync(queryDistributionBillDetailRequest).ConfigureAwait(false);
                _logger.LogInformation($"-----Admin：QueryDistributionBillDetail，账单明细查询，Request：{JsonConvert.SerializeObject(queryDistributionBillDetailRequest)}，Response：{(data == null ? "" : JsonConvert.SerializeObject(data))} ！");
                if (data == null)
                {
                    throw new Exception("账单明细查询无数据！");
                }
                if (data.StatusCode == 200)
                {
                    // Only Success decides here and Code is not checked; if Success has no value,
                    // reading it throws, and the catch below wraps that exception.
                    if (data.Body != null && data.Body.Success.Value)
                    {
                        return data.Body.Model;
                    }
                    throw new Exception("账单明细查询错误，错误信息：" + data?.Body?.Message + "！");
                }
                throw new Exception("账单明细查询错误！");
            }
            catch (Exception e)
            {
                throw new Exception("账单明细查询异常！", e);
            }
        }
    }
}
