/*
 * Opens, queries and modifies merchant accounts with a remote payment provider, handles the
 * provider's open-result callback, and pages through the locally stored registrations. Every
 * remote call follows the same steps: load the config row for the MemberId and TerminalId,
 * deserialize its JSON into the endpoint and certificate settings, build a header and a versioned
 * body, and pass them to the static AccountInfoManager. OpenAsync inserts a register row under an
 * Id it generates before the remote call. The same Id ends the callback URL, so OpenNotifyAsync
 * can find that row and store the ContractNo. QueryAsync and ModifyAsync later read the stored row
 * to address the same remote account. Local rows are written or changed only after the remote side
 * reports success.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using QuaviNia.BaoFu.Common.Helper;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.BaoFu.Payment;
using QuaviNia.XTime.Common.Dtos;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.PagingBase;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using QuaviNia.XTime.Shop.Service.Manager;
using static Util.Tools;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper;

namespace QuaviNia.XTime.Shop.Service
{
    /// <summary>
    /// GuidGenerator and Logger come from the ApplicationService base class. The AccountInfoManager
    /// calls are not awaited, although they run inside async methods.
    /// </summary>
    public class BfAccountAdminService : ApplicationService, IBfAccountAdminService
    {
        /// <summary>
        /// The manager builds and updates register entities. Inserting a new entity is done
        /// separately through _bfMerchantRegisterRepository.
        /// </summary>
        private readonly BfMerchantRegisterManager _bfMerchantRegisterManager;
        private readonly IBfMerchantRegisterRepository _bfMerchantRegisterRepository;
        private readonly IBfAccountConfigRepository _bfAccountConfigRepository;
        /// <summary>
        /// Only the callback uses it, to read the posted form and to write its plain-text reply
        /// straight to the response.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Used to lift the multi-tenant filter during the anonymous callback.
        /// </summary>
        private readonly IDataFilter _dataFilter;

        public BfAccountAdminService(BfMerchantRegisterManager bfMerchantRegisterManager,
            IBfMerchantRegisterRepository bfMerchantRegisterRepository,
            IBfAccountConfigRepository bfAccountConfigRepository,
            IHttpContextAccessor httpContextAccessor,
            IDataFilter dataFilter)
        {
            _bfMerchantRegisterManager = bfMerchantRegisterManager;
            _bfMerchantRegisterRepository = bfMerchantRegisterRepository;
            _bfAccountConfigRepository = bfAccountConfigRepository;
            _httpContextAccessor = httpContextAccessor;
            _dataFilter = dataFilter;
        }

        /// <summary>
        /// 宝付开户
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="DataNotExistsErrorException"></exception>
        [Authorize]
        public async Task<BfAccountCreateResponseDto> OpenAsync(BfAccountCreateRequestDto input)
        {
            // Every non-success path returns this object as constructed, so it carries no
            // RegisterId.
            var response = new BfAccountCreateResponseDto();
            try
            {
                //获取开户配置
                var bfAccountConfig = await _bfAccountConfigRepository.FindAsync(x => x.MemberId == input.MemberId && x.TerminalId == input.TerminalId).ConfigureAwait(false);
                // A missing row or an empty Config string stops the open before any remote call.
                // The exception goes through the catch below, which rethrows it.
                if (bfAccountConfig == null || bfAccountConfig.Config.IsNullOrEmpty())
                {
                    throw new DataNotExistsErrorException(nameof(bfAccountConfig));
                }
                //解析配置
                var bfAccountConfigDto = JsonHelper.Deserialize<BfAccountConfigDto>(bfAccountConfig.Config);

                //商户登记表的主键
                var registerId = GuidGenerator.Create();

                //组装请求参数
                var headerDto = new HeaderDto()
                {
                    MemberId = bfAccountConfig.MemberId,
                    TerminalId = bfAccountConfig.TerminalId,
                    ServiceTp = "T-1001-013-01",
                    VerifyType = "1"
                };
                // Only one AccInfo is sent, which is why the response is read only at Result[0].
                var accInfoList = new List<AccInfo>();
                var accInfo = new AccInfo()
                {
                    TransSerialNo = getId("TSN")
                };
                // Copies input's values onto accInfo after the initializer has set TransSerialNo.
                // SelfEmployed is later read from accInfo, not from input.
                JsonHelper.CopyProperties(input, accInfo);
                accInfoList.Add(accInfo);
                // When NotifyUrl is empty, the callback URL is built as base + route + Id. For
                // example, with base B it becomes
                // B/api/shop/admin/bf-account/register-call-back/{registerId}, and that GUID is
                // what OpenNotifyAsync receives. A NotifyUrl supplied by the caller is used as
                // given, with no Id appended.
                var body = new CreateAccountBody()
                {
                    Version = "4.1.0",
                    AccType = input.AccType,
                    NoticeUrl = input.NotifyUrl.IsNullOrEmpty() ? ConfigHelper.Configuration["App:BfPayCallbackUrl"] + "/api/shop/admin/bf-account/register-call-back/" + registerId.ToString() : input.NotifyUrl,
                    AccInfo = accInfoList,
                    BusinessType = "BCT2.0"
                };
                // Combines the endpoint, PfxFileName, PrivatePw and CerFileName from the config
                // JSON with the header and body built above.
                var requestDto = new CreateAccountRequestDto()
                {
                    ApiUrl = bfAccountConfigDto.ApiUrl,
                    Body = body,
                    Header = headerDto,
                    PfxFileName = bfAccountConfigDto.PfxFileName,
                    PrivatePw = bfAccountConfigDto.PrivatePw,
                    CerFileName = bfAccountConfigDto.CerFileName
                };

                //请求宝付开户接口
                Logger.LogInformation("宝付开户请求参数:{@Request}", JsonHelper.SerializeObject(new { requestDto.ApiUrl, requestDto.Header, body.Version, body.AccType, body.NoticeUrl, body.BusinessType, accInfo.TransSerialNo }));
                // The request log above lists only the endpoint, header, version, account type,
                // NoticeUrl, business type and serial number. PrivatePw and the AccInfo contents
                // are not in it.
                var openResponse = AccountInfoManager.OpenAccount(requestDto);
                Logger.LogInformation("宝付开户返回结果:{@Response}", JsonHelper.SerializeObject(openResponse));

                if (openResponse.Success)
                {
                    Logger.LogInformation("宝付开户接口请求成功");
                    // Result[0] matches the single AccInfo that was sent. An empty Result would
                    // throw here, and the catch would log and rethrow the error.
                    var openResult = openResponse.Result[0];
                    //0：失败 1：成功 2 处理中 -1异常
                    if (openResult.State == "0" || openResult.State == "-1")
                    {
                        // State "0" or "-1" returns the default response and stores nothing. Any
                        // other State, for example "2", falls through and is recorded below as an
                        // opened account.
                        Logger.LogInformation("宝付开户失败,错误信息:{ErrorMsg}", openResult.ErrorMsg);
                        return response;
                    }
                   
                    Logger.LogInformation("宝付开户成功,开始记录开户信息");
                    //记录开户信息
                    var bfMerchantRegister = await _bfMerchantRegisterManager.CreateAsync(registerId, input.MemberId, input.TerminalId, input.AccType, openResult.ContractNo, openResult.TransSerialNo, openResult.LoginNo, input.Email, accInfo.SelfEmployed, input.CustomerName, input.AliasName, input.CertificateNo, input.CertificateType, input.CorporateName, input.CorporateCertType, input.CorporateCertId, input.CorporateMobile, input.IndustryId, input.ContactName, input.ContactMobile, input.CardNo, input.BankName, input.DepositBankProvince, input.DepositBankCity, input.DepositBankName, input.RegisterCapital, input.CardUserName,input.PlatformNo,input.PlatformTerminalId).ConfigureAwait(false);
                    // The row keeps the ContractNo, TransSerialNo and LoginNo from the open
                    // response, and the callback may later overwrite ContractNo. Because this
                    // insert comes after the remote success check, a rejected open leaves no local
                    // row.
                    await _bfMerchantRegisterRepository.InsertAsync(bfMerchantRegister).ConfigureAwait(false);
                    Logger.LogInformation("宝付开户信息记录成功");
                    // RegisterId is the key the caller later passes to QueryAsync and ModifyAsync.
                    response = new BfAccountCreateResponseDto()
                    {
                        Result = true,
                        RegisterId = registerId
                    };
                    return response;
                }
                // Success was false, so nothing is stored and the default response is returned.
                Logger.LogInformation("宝付开户接口请求失败");
                return response;
               
            }
            catch (Exception e)
            {
                Logger.LogError(e, "宝付申请开户失败");
                // The error is logged and rethrown unchanged, so a DataNotExistsErrorException
                // also reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// 宝付开户通知回调
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public async Task OpenNotifyAsync(string registerId)
        {
            // Results are written to the raw HTTP response, not returned. An updated or unknown
            // row gets 200 with OK, and any exception gets 500 with FAIL.
            try
            {
                //获取回调参数
                var parameters = _httpContextAccessor.HttpContext.Request.Form.ToDictionary(f => f.Key, f => f.Value.ToString());
                var jsonParameters = JsonHelper.SerializeObject(parameters);
                Logger.LogInformation("-----App：OpenNotifyAsync，宝付开户结果回调，registerId：{RegisterId}，content：{Content}！", registerId, jsonParameters);
                
                // The callback runs anonymously, so there is no current tenant. Disabling the
                // IMultiTenant filter lets the lookups below find rows of any tenant, and the
                // filter is restored when the using block ends.
                using (_dataFilter.Disable<IMultiTenant>())
                {
                    // A registerId that is not a GUID makes Guid.Parse throw, which ends in the
                    // catch and a 500 FAIL reply.
                    var bfMerchantRegister = await _bfMerchantRegisterRepository.FindAsync(x => x.Id == Guid.Parse(registerId)).ConfigureAwait(false);
                    if (bfMerchantRegister != null)
                    {
                        //获取开户配置
                        var bfAccountConfig = await _bfAccountConfigRepository.FindAsync(x => x.MemberId == bfMerchantRegister.MemberId && x.TerminalId == bfMerchantRegister.TerminalId).ConfigureAwait(false);
                        //解析配置
                        var bfAccountConfigDto = JsonHelper.Deserialize<BfAccountConfigDto>(bfAccountConfig.Config);
                        // Decryption needs only the raw form map and the certificate file name.
                        // The config is looked up by the MemberId and TerminalId stored on the
                        // register row.
                        var requestDto = new CreateAccountNotifyRequestDto()
                        {
                            Content = parameters,
                            CerFileName = bfAccountConfigDto.CerFileName
                        };
                        //解密回调参数
                        var decryptResponse = AccountInfoManager.NotifyAccountDecrypt(requestDto);
                        // On success, only the ContractNo from the decrypted content is written
                        // back to the row.
                        if (decryptResponse.Success)
                        {
                            Logger.LogInformation("宝付开户结果回调解密成功,Content:{Content}", JsonHelper.SerializeObject(decryptResponse.Result));
                            await _bfMerchantRegisterManager.UpdateContractNoAsync(bfMerchantRegister, decryptResponse.Result.ContractNo).ConfigureAwait(false);
                            Logger.LogInformation("宝付开户结果回调更新商户客户号成功");
                            _httpContextAccessor.HttpContext.Response.StatusCode = 200;
                            await _httpContextAccessor.HttpContext.Response.WriteAsync("OK").ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // A registerId with no matching row is still answered with 200 OK.
                        Logger.LogInformation("宝付开户结果回调未找到对应的开户记录");
                        _httpContextAccessor.HttpContext.Response.StatusCode = 200;
                        await _httpContextAccessor.HttpContext.Response.WriteAsync("OK").ConfigureAwait(false);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, "宝付开户结果回调异常");
                // After logging, the reply is 500 with the body FAIL.
                _httpContextAccessor.HttpContext.Response.StatusCode = 500;
                await _httpContextAccessor.HttpContext.Response.WriteAsync("FAIL").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 宝付开户查询
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        /// <exception cref="DataNotExistsErrorException"></exception>
        [Authorize]
        public async Task<CreateAccountQueryResponseDto> QueryAsync(Guid registerId)
        {
            // This default object is returned when the register row is missing or the remote query
            // fails. A missing or empty config throws instead, and this method has no catch.
            var response = new CreateAccountQueryResponseDto();
            var bfMerchantRegister = await _bfMerchantRegisterRepository.FindAsync(x => x.Id == registerId).ConfigureAwait(false);
            if (bfMerchantRegister != null)
            {
                //获取开户配置
                var bfAccountConfig = await _bfAccountConfigRepository.FindAsync(x => x.MemberId == bfMerchantRegister.MemberId && x.TerminalId == bfMerchantRegister.TerminalId).ConfigureAwait(false);
                if (bfAccountConfig == null || bfAccountConfig.Config.IsNullOrEmpty())
                {
                    throw new DataNotExistsErrorException(nameof(bfAccountConfig));
                }
                //解析配置
                var bfAccountConfigDto = JsonHelper.Deserialize<BfAccountConfigDto>(bfAccountConfig.Config);
                //组装请求参数
                var headerDto = new HeaderDto()
                {
                    MemberId = bfAccountConfig.MemberId,
                    TerminalId = bfAccountConfig.TerminalId,
                    ServiceTp = "T-1001-013-03",
                    VerifyType = "1"
                };
                // The query body is filled entirely from the stored row, so it addresses the
                // account by the AccType, certificate data, PlatformNo and LoginNo saved at open
                // time.
                var body = new CreateAccountQueryBody
                {
                    Version = "4.1.0",
                    AccType = bfMerchantRegister.AccType,
                    CertificateNo = bfMerchantRegister.CertificateNo,
                    CertificateType = bfMerchantRegister.CertificateType,
                    PlatformNo = bfMerchantRegister.PlatformNo,
                    LoginNo = bfMerchantRegister.LoginNo
                };

                var requestDto = new CreateAccountQueryRequestDto()
                {
                    ApiUrl = bfAccountConfigDto.ApiUrl,
                    Body = body,
                    Header = headerDto,
                    PfxFileName = bfAccountConfigDto.PfxFileName,
                    PrivatePw = bfAccountConfigDto.PrivatePw,
                    CerFileName = bfAccountConfigDto.CerFileName
                };
                // The log covers only the endpoint, header, version, account type, PlatformNo and
                // LoginNo.
                Logger.LogInformation("宝付开户查询请求参数:{@Request}", JsonHelper.SerializeObject(new { requestDto.ApiUrl, requestDto.Header, body.Version, body.AccType, body.PlatformNo, body.LoginNo }));
                var queryResponse = AccountInfoManager.QueryAccount(requestDto);
                if (queryResponse.Success)
                {
                    // The remote result is passed to the caller as it is.
                    response = queryResponse.Result;
                    return response;
                }
                return response;
            }
            return response;
        }

        /// <summary>
        /// 宝付修改开户信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize]
        public async Task<AccountModifyResponseDto> ModifyAsync(BfAccountModifyRequestDto input)
        {
            // This default object is returned when the remote modify does not succeed.
            var response = new AccountModifyResponseDto();
            try
            {
                var register = await _bfMerchantRegisterRepository.FindAsync(x => x.Id == input.RegisterId).ConfigureAwait(false);
                // A missing register row throws here, and a missing or empty config throws just
                // below. The catch logs and rethrows both.
                if (register == null)
                {
                    throw new DataNotExistsErrorException(nameof(register));
                }
                var bfAccountConfig = await _bfAccountConfigRepository.FindAsync(x => x.MemberId == register.MemberId && x.TerminalId == register.TerminalId).ConfigureAwait(false);
                if (bfAccountConfig == null || bfAccountConfig.Config.IsNullOrEmpty())
                {
                    throw new DataNotExistsErrorException(nameof(bfAccountConfig));
                }
                //解析配置
                var bfAccountConfigDto = JsonHelper.Deserialize<BfAccountConfigDto>(bfAccountConfig.Config);
                //组装请求参数

                var headerDto = new HeaderDto()
                {
                    MemberId = bfAccountConfig.MemberId,
                    TerminalId = bfAccountConfig.TerminalId,
                    ServiceTp = "T-1001-013-02",
                    VerifyType = "1"
                };
                // ContractNo comes from the stored row, which holds either the value from the open
                // response or the one set by the callback. TransSerialNo is newly generated on
                // each call.
                var accInfo = new AccInfoModify()
                {
                    ContractNo = register.ContractNo,
                    TransSerialNo = getId("TSN")
                };
                // Copies input's values onto accInfo after ContractNo and TransSerialNo have been
                // set.
                JsonHelper.CopyProperties(input, accInfo);
                var body = new AccountModifyBody()
                {
                    Version = "4.1.0",
                    AccType = register.AccType,
                    AccInfo = accInfo
                };
                var requestDto = new AccountModifyRequestDto()
                {
                    ApiUrl = bfAccountConfigDto.ApiUrl,
                    PfxFileName = bfAccountConfigDto.PfxFileName,
                    PrivatePw = bfAccountConfigDto.PrivatePw,
                    CerFileName = bfAccountConfigDto.CerFileName,
                    Header = headerDto,
                    Body = body
                };
                //调用宝付开户修改接口
                Logger.LogInformation("宝付修改开户信息请求参数:{@Request}", new { requestDto.ApiUrl, requestDto.Header, body.Version, body.AccType, accInfo.ContractNo, accInfo.TransSerialNo });
                // The local record is changed only when this call reports Success.
                var modifyResponse = AccountInfoManager.ModifyAccount(requestDto);
                Logger.LogInformation("宝付修改开户信息返回结果:{@Response}", JsonHelper.SerializeObject(modifyResponse));
                if (modifyResponse.Success)
                {
                    Logger.LogInformation("宝付修改开户信息成功,开始修改记录");
                    //更新开户卡信息
                    await _bfMerchantRegisterManager.UpdateCardInfoAsync(register, input.CardNo, input.BankName, input.DepositBankProvince, input.DepositBankCity, input.DepositBankName, input.ContactName, input.ContactMobile, input.CorporateMobile).ConfigureAwait(false);
                    // The stored card, bank and contact fields are handed to the manager before
                    // the remote result is returned. On failure the row is untouched and the
                    // default response is returned.
                    response = modifyResponse.Result;
                    return response;
                }
                return response;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so callers see the original
                // exception.
                Logger.LogInformation(ex, "宝付修改开户信息失败");
                throw;
            }
        }

        /// <summary>
        /// 宝付开户分页
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize]
        public async Task<PagedResultDto<BfAccountCreatePageResponseDto>> GetPageAsync(BfAccountCreatePageRequestDto input)
        {
            var response = new PagedResultDto<BfAccountCreatePageResponseDto>();
            // PageSize becomes MaxResultCount, and input.GetSkipCount() supplies the SkipCount
            // that PageBy uses.
            var pagedRequestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };
            // Each filter applies only when its input string is non-empty, so with all three empty
            // every row is listed.
            var query = (await _bfMerchantRegisterRepository.GetQueryableAsync().ConfigureAwait(false))
                .WhereIf(!input.MemberId.IsNullOrEmpty(), x => x.MemberId == input.MemberId)
                .WhereIf(!input.TerminalId.IsNullOrEmpty(), x => x.TerminalId == input.TerminalId)
                .WhereIf(!input.LoginNo.IsNullOrEmpty(), x => x.LoginNo == input.LoginNo);

            // Sorts newest first before paging, so each page is a slice of that order. Only a
            // subset of columns is projected, leaving out card, bank and contact details.
            var list = await query.OrderByDescending(x => x.CreationTime).PageBy(pagedRequestDto).Select(s => new BfAccountCreatePageResponseDto
            {
                Id = s.Id,
                MemberId = s.MemberId,
                TerminalId = s.TerminalId,
                AccType = s.AccType,
                ContractNo = s.ContractNo,
                TransSerialNo = s.TransSerialNo,
                LoginNo = s.LoginNo,
                Email = s.Email,
                SelfEmployed = s.SelfEmployed,
                CustomerName = s.CustomerName,
                AliasName = s.AliasName,
                CertificateNo = s.CertificateNo,
                CertificateType = s.CertificateType,
                CorporateName = s.CorporateName
            }).ToListAsync().ConfigureAwait(false);

            // Counts the filtered but unpaged query, so the total covers every match and not just
            // this page. This is a second database query, separate from the one for the list.
            var count = await query.CountAsync().ConfigureAwait(false);

            // Pairs the total count with the current page's items for the paged result.
            response = new PagedResultDto<BfAccountCreatePageResponseDto>(count, list);
            return response;
        }
    }
}
