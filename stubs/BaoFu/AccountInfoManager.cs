// Stand-in for the BaoFu merchant-account client (BCT2.0 account opening, query and change; a payment service, not
// rebuilt). It sends nothing, signs nothing and reads no certificate (ApiUrl, PfxFileName, PrivatePw and CerFileName
// are taken as given): it keeps the account applications it was given in a JSON file under the temp folder,
// Path.Combine(Path.GetTempPath(), "baofu-standin", "accounts.json") (loaded under a process lock at each call and
// saved after each change, so an application made in one process can be decided and queried in the next), keyed by
// the login number it gives each application, and answers from them. An application it accepts is undecided: state
// "2" (processing) with an empty contract number. Only the payment service's account notice decides it; the notice
// is the form the payment service posts to the application's NoticeUrl, and this stand-in reads one field of it:
//   data_content = Base64 (UTF-8) of the JSON {"LoginNo": "...", "ContractNo": "...", "State": "1", "ErrorMsg": "..."}
// State "1" (opened, ContractNo required), "0" (refused) or "-1" (failed); ErrorMsg is optional.
// NotifyContentHelper.Encode builds the field's value. A query answers the kept application; a change is accepted
// only for the contract number of an opened account; an unknown application or contract is refused.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using QuaviNia.BaoFu.Common;
using QuaviNia.BaoFu.Common.Helper;
using QuaviNia.BaoFu.Payment.Dtos;

namespace QuaviNia.BaoFu.Common
{
    /// <summary>The state of an account application, as BaoFu answers it.</summary>
    public static class BaoFuAccountState
    {
        /// <summary>Refused.</summary>
        public const string Failed = "0";

        /// <summary>Opened: the account has a contract number.</summary>
        public const string Opened = "1";

        /// <summary>Accepted and not yet decided.</summary>
        public const string Processing = "2";

        /// <summary>Failed at the payment service.</summary>
        public const string Error = "-1";
    }
}

namespace QuaviNia.BaoFu.Common.Helper
{
    /// <summary>
    /// The content of the payment service's notices: one form field, <see cref="DataField"/>, holding the Base64
    /// (UTF-8) of the notice's JSON.
    /// </summary>
    public static class NotifyContentHelper
    {
        /// <summary>The name of the form field that holds the notice.</summary>
        public const string DataField = "data_content";

        /// <summary>The value of the <see cref="DataField"/> field for a notice carrying the data.</summary>
        public static string Encode(object data) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));

        /// <summary>
        /// Reads the notice out of the posted form: false, with the reason, when the field is missing or is not the
        /// Base64 of a JSON object.
        /// </summary>
        public static bool TryDecode<T>(IDictionary<string, string> form, out T data, out string error) where T : class
        {
            data = null;
            if (form == null || !form.TryGetValue(DataField, out var content) || string.IsNullOrWhiteSpace(content))
            {
                error = DataField + " is required.";
                return false;
            }

            try
            {
                data = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(content.Trim())));
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                error = DataField + " is not the Base64 of a JSON notice: " + e.Message;
                return false;
            }

            error = data == null ? DataField + " holds no notice." : null;
            return data != null;
        }
    }
}

namespace QuaviNia.BaoFu.Payment
{
    public static class AccountInfoManager
    {
        /// <summary>Account type of a person.</summary>
        private const int Personal = 1;

        /// <summary>Account type of an enterprise (or a self-employed business).</summary>
        private const int Enterprise = 2;

        private const string OpenServiceTp = "T-1001-013-01";
        private const string ModifyServiceTp = "T-1001-013-02";
        private const string QueryServiceTp = "T-1001-013-03";

        private static readonly object Lock = new();
        private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "baofu-standin", "accounts.json");
        private static readonly Dictionary<string, AccountApplication> ByLoginNo = new();

        /// <summary>
        /// Applies to open an account for each AccInfo of the body. It needs the ApiUrl, the header's MemberId and
        /// TerminalId, the NoticeUrl, an AccType of 1 (person) or 2 (enterprise) and at least one AccInfo with a
        /// TransSerialNo, CustomerName, CertificateNo and CardNo (an enterprise also its CorporateName and
        /// CorporateCertId); anything missing refuses the whole request. The answer has one result per AccInfo:
        /// state "2" with the TransSerialNo, the LoginNo given to the application and an empty ContractNo; or
        /// state "0" with the reason when the member already has an opened account of that type for the
        /// certificate. Sending the same TransSerialNo again answers the application already made.
        /// </summary>
        public static BaoFuResponse<List<CreateAccountResponseDto>> OpenAccount(CreateAccountRequestDto request)
        {
            var body = request?.Body;
            var missing = CheckCall(request?.ApiUrl, request?.Header, OpenServiceTp)
                ?? (body == null ? "Body"
                : string.IsNullOrEmpty(body.NoticeUrl) ? "Body.NoticeUrl"
                : body.AccType != Personal && body.AccType != Enterprise ? "Body.AccType (1 or 2)"
                : body.AccInfo == null || body.AccInfo.Count == 0 ? "Body.AccInfo"
                : null);
            for (var i = 0; missing == null && i < body.AccInfo.Count; i++)
            {
                var info = body.AccInfo[i];
                var field = info == null ? "" : MissingAccountField(body.AccType, info);
                missing = field == null ? null : $"Body.AccInfo[{i}]" + (field.Length == 0 ? "" : "." + field);
            }

            if (missing != null)
            {
                return Fail<List<CreateAccountResponseDto>>(missing + " is required.");
            }

            lock (Lock)
            {
                Load();
                var results = new List<CreateAccountResponseDto>();
                foreach (var info in body.AccInfo)
                {
                    var known = ByLoginNo.Values.FirstOrDefault(a => a.MemberId == request.Header.MemberId && a.AccInfo.TransSerialNo == info.TransSerialNo);
                    if (known != null)
                    {
                        results.Add(known.AccInfo.CertificateNo == info.CertificateNo && known.AccType == body.AccType
                            ? OpenAnswer(known)
                            : new CreateAccountResponseDto
                            {
                                State = BaoFuAccountState.Failed,
                                TransSerialNo = info.TransSerialNo,
                                ErrorMsg = $"TransSerialNo {info.TransSerialNo} was used for another application."
                            });
                        continue;
                    }

                    var opened = ByLoginNo.Values.FirstOrDefault(a => a.MemberId == request.Header.MemberId && a.AccType == body.AccType
                        && a.AccInfo.CertificateNo == info.CertificateNo && a.State == BaoFuAccountState.Opened);
                    if (opened != null)
                    {
                        results.Add(new CreateAccountResponseDto
                        {
                            State = BaoFuAccountState.Failed,
                            TransSerialNo = info.TransSerialNo,
                            ErrorMsg = $"Certificate {info.CertificateNo} already has an account (LoginNo {opened.LoginNo})."
                        });
                        continue;
                    }

                    var application = new AccountApplication
                    {
                        LoginNo = "LN" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
                        MemberId = request.Header.MemberId,
                        TerminalId = request.Header.TerminalId,
                        AccType = body.AccType,
                        NoticeUrl = body.NoticeUrl,
                        AppliedAt = DateTime.Now,
                        AccInfo = info,
                        State = BaoFuAccountState.Processing,
                        ContractNo = ""
                    };
                    ByLoginNo[application.LoginNo] = application;
                    results.Add(OpenAnswer(application));
                }

                Save();
                return Ok(results);
            }
        }

        /// <summary>
        /// Reads the payment service's account notice out of the posted form (see the file's header for the field)
        /// and records its decision on the application: the answer carries the LoginNo, ContractNo and State. A
        /// notice that is missing or malformed, names no known application, or contradicts a decision already
        /// recorded fails with the reason; the same notice sent again answers the same.
        /// </summary>
        public static BaoFuResponse<CreateAccountNotifyResponseDto> NotifyAccountDecrypt(CreateAccountNotifyRequestDto request)
        {
            if (!NotifyContentHelper.TryDecode<CreateAccountNotifyResponseDto>(request?.Content, out var notice, out var error))
            {
                return Fail<CreateAccountNotifyResponseDto>(error);
            }

            var invalid = string.IsNullOrEmpty(notice.LoginNo) ? "The notice has no LoginNo."
                : notice.State != BaoFuAccountState.Opened && notice.State != BaoFuAccountState.Failed && notice.State != BaoFuAccountState.Error
                    ? $"The notice's State \"{notice.State}\" is not a decision (1, 0 or -1)."
                : notice.State == BaoFuAccountState.Opened && string.IsNullOrEmpty(notice.ContractNo) ? "The notice opens an account without a ContractNo."
                : null;
            if (invalid != null)
            {
                return Fail<CreateAccountNotifyResponseDto>(invalid);
            }

            if (notice.State != BaoFuAccountState.Opened)
            {
                notice.ContractNo = "";
            }

            lock (Lock)
            {
                Load();
                if (!ByLoginNo.TryGetValue(notice.LoginNo, out var application))
                {
                    return Fail<CreateAccountNotifyResponseDto>($"No account application {notice.LoginNo}.");
                }

                if (application.State != BaoFuAccountState.Processing)
                {
                    if (application.State != notice.State || application.ContractNo != notice.ContractNo)
                    {
                        return Fail<CreateAccountNotifyResponseDto>($"The account application {notice.LoginNo} was already decided (State {application.State}, ContractNo \"{application.ContractNo}\").");
                    }
                }
                else
                {
                    if (notice.State == BaoFuAccountState.Opened && ByLoginNo.Values.Any(a => a != application && a.ContractNo == notice.ContractNo))
                    {
                        return Fail<CreateAccountNotifyResponseDto>($"ContractNo {notice.ContractNo} belongs to another account.");
                    }

                    application.State = notice.State;
                    application.ContractNo = notice.ContractNo;
                    application.ErrorMsg = notice.ErrorMsg;
                    Save();
                }

                return Ok(new CreateAccountNotifyResponseDto
                {
                    LoginNo = application.LoginNo,
                    ContractNo = application.ContractNo,
                    State = application.State,
                    ErrorMsg = application.ErrorMsg
                });
            }
        }

        /// <summary>
        /// Answers the member's application named by the body's LoginNo, or else its latest application for the
        /// CertificateNo (of the AccType, when given): its state, contract number (empty until opened) and holder.
        /// An unknown application fails.
        /// </summary>
        public static BaoFuResponse<CreateAccountQueryResponseDto> QueryAccount(CreateAccountQueryRequestDto request)
        {
            var body = request?.Body;
            var missing = CheckCall(request?.ApiUrl, request?.Header, QueryServiceTp)
                ?? (body == null ? "Body"
                : string.IsNullOrEmpty(body.LoginNo) && string.IsNullOrEmpty(body.CertificateNo) ? "Body.LoginNo or Body.CertificateNo"
                : null);
            if (missing != null)
            {
                return Fail<CreateAccountQueryResponseDto>(missing + " is required.");
            }

            lock (Lock)
            {
                Load();
                AccountApplication application;
                if (!string.IsNullOrEmpty(body.LoginNo))
                {
                    ByLoginNo.TryGetValue(body.LoginNo, out application);
                    if (application != null && application.MemberId != request.Header.MemberId)
                    {
                        application = null;
                    }
                }
                else
                {
                    application = ByLoginNo.Values
                        .Where(a => a.MemberId == request.Header.MemberId && a.AccInfo.CertificateNo == body.CertificateNo
                            && (body.AccType == 0 || a.AccType == body.AccType)
                            && (string.IsNullOrEmpty(body.CertificateType) || string.IsNullOrEmpty(a.AccInfo.CertificateType) || a.AccInfo.CertificateType == body.CertificateType))
                        .OrderByDescending(a => a.AppliedAt)
                        .FirstOrDefault();
                }

                if (application == null)
                {
                    return Fail<CreateAccountQueryResponseDto>($"No account application {(string.IsNullOrEmpty(body.LoginNo) ? "for certificate " + body.CertificateNo : body.LoginNo)} of member {request.Header.MemberId}.");
                }

                return Ok(new CreateAccountQueryResponseDto
                {
                    AccType = application.AccType,
                    LoginNo = application.LoginNo,
                    ContractNo = application.ContractNo,
                    TransSerialNo = application.AccInfo.TransSerialNo,
                    State = application.State,
                    ErrorMsg = application.ErrorMsg,
                    CustomerName = application.AccInfo.CustomerName,
                    CertificateType = application.AccInfo.CertificateType,
                    CertificateNo = application.AccInfo.CertificateNo
                });
            }
        }

        /// <summary>
        /// Changes the card and contact details of the member's opened account named by AccInfo.ContractNo: each
        /// field given replaces the kept one, a null or empty field keeps it. The answer echoes the ContractNo and
        /// TransSerialNo. An unknown contract number, or one of another account type, is refused.
        /// </summary>
        public static BaoFuResponse<AccountModifyResponseDto> ModifyAccount(AccountModifyRequestDto request)
        {
            var change = request?.Body?.AccInfo;
            var missing = CheckCall(request?.ApiUrl, request?.Header, ModifyServiceTp)
                ?? (request.Body == null ? "Body"
                : change == null ? "Body.AccInfo"
                : string.IsNullOrEmpty(change.ContractNo) ? "Body.AccInfo.ContractNo"
                : string.IsNullOrEmpty(change.TransSerialNo) ? "Body.AccInfo.TransSerialNo"
                : null);
            if (missing != null)
            {
                return Fail<AccountModifyResponseDto>(missing + " is required.");
            }

            lock (Lock)
            {
                Load();
                var application = ByLoginNo.Values.FirstOrDefault(a => a.MemberId == request.Header.MemberId && a.State == BaoFuAccountState.Opened && a.ContractNo == change.ContractNo);
                if (application == null)
                {
                    return Fail<AccountModifyResponseDto>($"No opened account {change.ContractNo} of member {request.Header.MemberId}.");
                }

                if (request.Body.AccType != 0 && request.Body.AccType != application.AccType)
                {
                    return Fail<AccountModifyResponseDto>($"The account {change.ContractNo} is of type {application.AccType}, not {request.Body.AccType}.");
                }

                var kept = application.AccInfo;
                kept.CardNo = Changed(change.CardNo, kept.CardNo);
                kept.BankName = Changed(change.BankName, kept.BankName);
                kept.DepositBankProvince = Changed(change.DepositBankProvince, kept.DepositBankProvince);
                kept.DepositBankCity = Changed(change.DepositBankCity, kept.DepositBankCity);
                kept.DepositBankName = Changed(change.DepositBankName, kept.DepositBankName);
                kept.ContactName = Changed(change.ContactName, kept.ContactName);
                kept.ContactMobile = Changed(change.ContactMobile, kept.ContactMobile);
                kept.CorporateMobile = Changed(change.CorporateMobile, kept.CorporateMobile);
                Save();
                return Ok(new AccountModifyResponseDto
                {
                    ContractNo = application.ContractNo,
                    TransSerialNo = change.TransSerialNo
                });
            }
        }

        /// <summary>The first thing missing from the call's address and header, or null.</summary>
        private static string CheckCall(string apiUrl, HeaderDto header, string serviceTp)
        {
            if (string.IsNullOrEmpty(apiUrl))
            {
                return "ApiUrl";
            }

            if (header == null || string.IsNullOrEmpty(header.MemberId))
            {
                return "Header.MemberId";
            }

            if (string.IsNullOrEmpty(header.TerminalId))
            {
                return "Header.TerminalId";
            }

            return string.IsNullOrEmpty(header.ServiceTp) || header.ServiceTp == serviceTp ? null : $"Header.ServiceTp {serviceTp}";
        }

        /// <summary>The first field the account type needs that the AccInfo lacks, or null.</summary>
        private static string MissingAccountField(int accType, AccInfo info) =>
            string.IsNullOrEmpty(info.TransSerialNo) ? "TransSerialNo"
            : string.IsNullOrEmpty(info.CustomerName) ? "CustomerName"
            : string.IsNullOrEmpty(info.CertificateNo) ? "CertificateNo"
            : string.IsNullOrEmpty(info.CardNo) ? "CardNo"
            : accType == Enterprise && string.IsNullOrEmpty(info.CorporateName) ? "CorporateName"
            : accType == Enterprise && string.IsNullOrEmpty(info.CorporateCertId) ? "CorporateCertId"
            : null;

        private static string Changed(string given, string kept) => string.IsNullOrEmpty(given) ? kept : given;

        /// <summary>Replaces the applications in memory with those in the state file (called under the lock).</summary>
        private static void Load()
        {
            ByLoginNo.Clear();
            var applications = File.Exists(StateFile) ? JsonConvert.DeserializeObject<List<AccountApplication>>(File.ReadAllText(StateFile)) : null;
            foreach (var application in applications ?? new List<AccountApplication>())
            {
                ByLoginNo[application.LoginNo] = application;
            }
        }

        /// <summary>Writes the applications in memory to the state file (called under the lock).</summary>
        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, JsonConvert.SerializeObject(ByLoginNo.Values, Formatting.Indented));
        }

        private static CreateAccountResponseDto OpenAnswer(AccountApplication application) => new()
        {
            State = application.State,
            ErrorMsg = application.ErrorMsg,
            TransSerialNo = application.AccInfo.TransSerialNo,
            LoginNo = application.LoginNo,
            ContractNo = application.ContractNo
        };

        private static BaoFuResponse<T> Ok<T>(T result) => new() { Success = true, Result = result };

        private static BaoFuResponse<T> Fail<T>(string message) => new() { Success = false, Message = message };

        private sealed class AccountApplication
        {
            public string LoginNo { get; init; }

            public string MemberId { get; init; }

            public string TerminalId { get; init; }

            public int AccType { get; init; }

            public string NoticeUrl { get; init; }

            public DateTime AppliedAt { get; init; }

            /// <summary>The account details as applied for, with the changes made since.</summary>
            public AccInfo AccInfo { get; init; }

            public string State { get; set; }

            /// <summary>Empty until a notice opens the account.</summary>
            public string ContractNo { get; set; }

            public string ErrorMsg { get; set; }
        }
    }
}

namespace QuaviNia.BaoFu.Payment.Dtos
{
    /// <summary>The header of every account call: the merchant's member and terminal, the service type and the verify type.</summary>
    public class HeaderDto
    {
        public string MemberId { get; set; }

        public string TerminalId { get; set; }

        /// <summary>T-1001-013-01 open, T-1001-013-02 change, T-1001-013-03 query.</summary>
        public string ServiceTp { get; set; }

        public string VerifyType { get; set; }
    }

    /// <summary>
    /// One account to open. CustomerName and CertificateNo are the holder (a person, or the enterprise and its
    /// credit code); an enterprise names its legal representative in the Corporate* fields; the Card* and
    /// DepositBank* fields are the settlement card; SelfEmployed marks an enterprise account of a self-employed business.
    /// </summary>
    public class AccInfo
    {
        public string TransSerialNo { get; set; }

        public string Email { get; set; }

        public bool SelfEmployed { get; set; }

        public string CustomerName { get; set; }

        public string AliasName { get; set; }

        public string CertificateNo { get; set; }

        public string CertificateType { get; set; }

        public string CorporateName { get; set; }

        public string CorporateCertType { get; set; }

        public string CorporateCertId { get; set; }

        public string CorporateMobile { get; set; }

        public string IndustryId { get; set; }

        public string ContactName { get; set; }

        public string ContactMobile { get; set; }

        public string CardNo { get; set; }

        public string BankName { get; set; }

        public string DepositBankProvince { get; set; }

        public string DepositBankCity { get; set; }

        public string DepositBankName { get; set; }

        public string RegisterCapital { get; set; }

        public string CardUserName { get; set; }

        public string PlatformNo { get; set; }

        public string PlatformTerminalId { get; set; }
    }

    /// <summary>AccType is 1 (person) or 2 (enterprise).</summary>
    public class CreateAccountBody
    {
        public string Version { get; set; }

        public int AccType { get; set; }

        /// <summary>Where the payment service posts its account notice.</summary>
        public string NoticeUrl { get; set; }

        public List<AccInfo> AccInfo { get; set; } = new();

        public string BusinessType { get; set; }
    }

    public class CreateAccountRequestDto
    {
        public string ApiUrl { get; set; }

        public string PfxFileName { get; set; }

        public string PrivatePw { get; set; }

        public string CerFileName { get; set; }

        public HeaderDto Header { get; set; }

        public CreateAccountBody Body { get; set; }
    }

    /// <summary>The answer for one AccInfo: State 0 refused, 1 opened, 2 processing, -1 failed; ContractNo is empty until opened.</summary>
    public class CreateAccountResponseDto
    {
        public string State { get; set; }

        public string ErrorMsg { get; set; }

        public string TransSerialNo { get; set; }

        public string LoginNo { get; set; }

        public string ContractNo { get; set; }
    }

    /// <summary>The posted notice form (field data_content) and the certificate it would be decrypted with.</summary>
    public class CreateAccountNotifyRequestDto
    {
        public Dictionary<string, string> Content { get; set; }

        public string CerFileName { get; set; }
    }

    /// <summary>The notice's decision on the application LoginNo: State 1 with its ContractNo, or 0 / -1 with an empty one.</summary>
    public class CreateAccountNotifyResponseDto
    {
        public string LoginNo { get; set; }

        public string ContractNo { get; set; }

        public string State { get; set; }

        public string ErrorMsg { get; set; }
    }

    /// <summary>The application to query, by LoginNo or else by certificate.</summary>
    public class CreateAccountQueryBody
    {
        public string Version { get; set; }

        public int AccType { get; set; }

        public string CertificateNo { get; set; }

        public string CertificateType { get; set; }

        public string PlatformNo { get; set; }

        public string LoginNo { get; set; }
    }

    public class CreateAccountQueryRequestDto
    {
        public string ApiUrl { get; set; }

        public string PfxFileName { get; set; }

        public string PrivatePw { get; set; }

        public string CerFileName { get; set; }

        public HeaderDto Header { get; set; }

        public CreateAccountQueryBody Body { get; set; }
    }

    /// <summary>The application's state (0 refused, 1 opened, 2 processing, -1 failed), its contract number (empty until opened) and holder.</summary>
    public class CreateAccountQueryResponseDto
    {
        public int AccType { get; set; }

        public string LoginNo { get; set; }

        public string ContractNo { get; set; }

        public string TransSerialNo { get; set; }

        public string State { get; set; }

        public string ErrorMsg { get; set; }

        public string CustomerName { get; set; }

        public string CertificateType { get; set; }

        public string CertificateNo { get; set; }
    }

    /// <summary>The new card and contact details of the opened account ContractNo; an empty field keeps the old one.</summary>
    public class AccInfoModify
    {
        public string ContractNo { get; set; }

        public string TransSerialNo { get; set; }

        public string CardNo { get; set; }

        public string BankName { get; set; }

        public string DepositBankProvince { get; set; }

        public string DepositBankCity { get; set; }

        public string DepositBankName { get; set; }

        public string ContactName { get; set; }

        public string ContactMobile { get; set; }

        public string CorporateMobile { get; set; }
    }

    public class AccountModifyBody
    {
        public string Version { get; set; }

        public int AccType { get; set; }

        public AccInfoModify AccInfo { get; set; }
    }

    public class AccountModifyRequestDto
    {
        public string ApiUrl { get; set; }

        public string PfxFileName { get; set; }

        public string PrivatePw { get; set; }

        public string CerFileName { get; set; }

        public HeaderDto Header { get; set; }

        public AccountModifyBody Body { get; set; }
    }

    /// <summary>The changed account's ContractNo and the change's TransSerialNo.</summary>
    public class AccountModifyResponseDto
    {
        public string ContractNo { get; set; }

        public string TransSerialNo { get; set; }
    }
}
