// Stand-in for the user platform's points records (an outside service of the user platform, not rebuilt): the
// service the shop asks, its request and answer, and the records' source. It sends nothing and makes no record: it
// keeps the points records it is given in a JSON file under the temp folder,
// Path.Combine(Path.GetTempPath(), "user-platform-standin", "integral-details.json") (written by hand, as the README
// does, or through Give; read at each call, so a record given in one process is found in the next), and answers the
// codes of a user's records on a site, of a source, for an order number, cancelled or not.
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Enum
{
    /// <summary>
    /// Where a points record comes from.
    /// </summary>
    public enum IntegralDetailsSource
    {
        /// <summary>Points spent on an exchange in the points mall.</summary>
        PointsExchangeGoods = 1
    }
}

namespace QuaviNia.XTime.Shop.Shop.Dto
{
    /// <summary>
    /// Which points records to find: the user's (ChargeObject) on a site, of a source, for an order number, cancelled
    /// or not.
    /// </summary>
    public class GetExtensionIntegralDetailsRecordCodeListRequestDto
    {
        public Guid? ChargeObject { get; set; }

        public string SiteCode { get; set; }

        public IntegralDetailsSource IntegralDetailsSource { get; set; }

        public string OrderNo { get; set; }

        public bool IsCancelReceive { get; set; }
    }

    /// <summary>
    /// The points records found: how many, and their record codes.
    /// </summary>
    public class GetExtensionIntegralDetailsRecordCodeListResponseDto
    {
        public int ItemCount { get; set; }

        public List<string> Items { get; set; } = new();
    }
}

namespace QuaviNia.XTime.Shop.Shop
{
    /// <summary>
    /// The points records of the user platform: a user's records of a source for an order.
    /// </summary>
    public interface IExtensionIntegralDetailsService : IApplicationService
    {
        Task<GetExtensionIntegralDetailsRecordCodeListResponseDto> GetExtensionIntegralDetailsRecordCodeAsync(GetExtensionIntegralDetailsRecordCodeListRequestDto input);
    }

    /// <summary>A points record of the user platform: its code, whose points, on which site, of which source, for which order.</summary>
    public class IntegralDetailsRecord
    {
        public string RecordCode { get; set; }

        public Guid ChargeObject { get; set; }

        public string SiteCode { get; set; }

        public IntegralDetailsSource IntegralDetailsSource { get; set; }

        public string OrderNo { get; set; }

        public bool IsCancelReceive { get; set; }
    }

    public class StandInExtensionIntegralDetailsService : IExtensionIntegralDetailsService
    {
        private static readonly object Lock = new();
        private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "user-platform-standin", "integral-details.json");

        public Task<GetExtensionIntegralDetailsRecordCodeListResponseDto> GetExtensionIntegralDetailsRecordCodeAsync(GetExtensionIntegralDetailsRecordCodeListRequestDto input)
        {
            var codes = Load().Where(x => x.ChargeObject == input.ChargeObject && x.SiteCode == input.SiteCode && x.IntegralDetailsSource == input.IntegralDetailsSource
                && x.OrderNo == input.OrderNo && x.IsCancelReceive == input.IsCancelReceive).Select(x => x.RecordCode).ToList();
            return Task.FromResult(new GetExtensionIntegralDetailsRecordCodeListResponseDto { ItemCount = codes.Count, Items = codes });
        }

        /// <summary>Keeps a record the user platform made, beside those in the file.</summary>
        public static void Give(IntegralDetailsRecord record)
        {
            lock (Lock)
            {
                var records = Load();
                records.Add(record);
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                File.WriteAllText(StateFile, JsonConvert.SerializeObject(records, Formatting.Indented));
            }
        }

        private static List<IntegralDetailsRecord> Load()
        {
            lock (Lock)
            {
                return (File.Exists(StateFile) ? JsonConvert.DeserializeObject<List<IntegralDetailsRecord>>(File.ReadAllText(StateFile)) : null) ?? new List<IntegralDetailsRecord>();
            }
        }
    }
}
