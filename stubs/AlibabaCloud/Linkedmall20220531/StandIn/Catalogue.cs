// Stand-in for the LinkedMall OpenAPI SDK: reads the stand-in mall's catalogue (linkedmall-catalogue.json in the output folder).
using Newtonsoft.Json;

namespace AlibabaCloud.SDK.Linkedmall20220531.StandIn
{
    /// <summary>The fixed data of the mall: division tree, items with SKUs, refund reasons, categories, return address.</summary>
    internal sealed class Catalogue
    {
        public const string FileName = "linkedmall-catalogue.json";

        private static readonly Lazy<Catalogue> Shared = new(Load, LazyThreadSafetyMode.ExecutionAndPublication);

        private Dictionary<string, CatalogueDivision> _divisionsByCode;
        private Dictionary<string, CatalogueItem> _itemsById;

        public List<CatalogueDivision> Divisions { get; set; } = new();

        public List<CatalogueItem> Items { get; set; } = new();

        /// <summary>Keyed by claim type ("1" refund only, "3" return and refund).</summary>
        public Dictionary<string, List<CatalogueRefundReason>> RefundReasons { get; set; } = new();

        public List<CatalogueCategory> Categories { get; set; } = new();

        public CatalogueReturnAddress ReturnAddress { get; set; }

        public static Catalogue Instance => Shared.Value;

        public CatalogueDivision FindDivision(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            return _divisionsByCode.TryGetValue(code.Trim(), out var division) ? division : null;
        }

        public CatalogueItem FindItem(string lmItemId)
        {
            if (string.IsNullOrWhiteSpace(lmItemId))
            {
                return null;
            }

            return _itemsById.TryGetValue(lmItemId.Trim(), out var item) ? item : null;
        }

        public List<CatalogueRefundReason> ReasonsOf(int claimType)
        {
            return RefundReasons.TryGetValue(claimType.ToString(), out var reasons) ? reasons : new List<CatalogueRefundReason>();
        }

        /// <summary>
        /// The catalogue is read once per process, on the first call that needs it, from the
        /// application's output folder. A missing, empty or duplicate-keyed file throws at that
        /// first call. The SDK has no such file and gets this data from the service on each
        /// request.
        /// </summary>
        private static Catalogue Load()
        {
            var path = Path.Combine(AppContext.BaseDirectory, FileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    $"The mall stand-in's catalogue is missing: {path}. The stubs project copies it to the output folder.",
                    path);
            }

            var catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path))
                ?? throw new InvalidDataException($"The mall stand-in's catalogue {path} is empty.");
            catalogue.Index(path);
            return catalogue;
        }

        private void Index(string path)
        {
            _divisionsByCode = new Dictionary<string, CatalogueDivision>(StringComparer.Ordinal);
            var pending = new Stack<CatalogueDivision>(Divisions);
            while (pending.Count > 0)
            {
                var division = pending.Pop();
                if (string.IsNullOrWhiteSpace(division.Code) || !_divisionsByCode.TryAdd(division.Code, division))
                {
                    throw new InvalidDataException($"The catalogue {path} has a division without a code or a code twice ('{division.Code}').");
                }

                division.Children ??= new List<CatalogueDivision>();
                foreach (var child in division.Children)
                {
                    pending.Push(child);
                }
            }

            _itemsById = new Dictionary<string, CatalogueItem>(StringComparer.Ordinal);
            foreach (var item in Items)
            {
                if (string.IsNullOrWhiteSpace(item.LmItemId) || !_itemsById.TryAdd(item.LmItemId, item))
                {
                    throw new InvalidDataException($"The catalogue {path} has an item without an id or an id twice ('{item.LmItemId}').");
                }

                item.Skus ??= new List<CatalogueSku>();
            }
        }
    }

    internal sealed class CatalogueDivision
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public List<CatalogueDivision> Children { get; set; }

        /// <summary>A county: a division without children; only these are delivery addresses.</summary>
        [JsonIgnore]
        public bool IsCounty => Children == null || Children.Count == 0;
    }

    internal sealed class CatalogueItem
    {
        public string LmItemId { get; set; }

        public string Title { get; set; }

        public string Category { get; set; }

        public List<CatalogueSku> Skus { get; set; }

        public CatalogueSku FindSku(long skuId) => Skus.FirstOrDefault(s => s.SkuId == skuId);
    }

    internal sealed class CatalogueSku
    {
        public long SkuId { get; set; }

        public string Title { get; set; }

        public string PicUrl { get; set; }

        public long PriceCent { get; set; }

        /// <summary>The stock before any order; the stock left subtracts what the mall's trades took.</summary>
        public int Stock { get; set; }

        /// <summary>1 = on sale, 0 = off sale.</summary>
        public int Status { get; set; }
    }

    internal sealed class CatalogueRefundReason
    {
        public string ReasonTextId { get; set; }

        public string ReasonTips { get; set; }

        public bool ProofRequired { get; set; }

        public bool RefundDescRequired { get; set; }
    }

    internal sealed class CatalogueCategory
    {
        public long CategoryId { get; set; }

        public string Name { get; set; }

        public long ParentId { get; set; }
    }

    internal sealed class CatalogueReturnAddress
    {
        public string Name { get; set; }

        public string Tel { get; set; }

        public string Address { get; set; }

        public string ZipCode { get; set; }
    }
}
