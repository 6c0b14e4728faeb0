namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// A points-mall activity's settings and its goods; the goods list replaces the old one.
/// </summary>
public class UpdateShopPointsMallActivityRequestDto
{
    public string Name { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsDirectBuy { get; set; }

    public int LimitCount { get; set; }

    public QuaviNia.XTime.Enum.Status Status { get; set; }

    public List<ShopGoodSkuDto> ShopGoodSku { get; set; } = new();
}

/// <summary>
/// A new points-mall activity of a site.
/// </summary>
public class CreateShopPointsMallActivityRequestDto : UpdateShopPointsMallActivityRequestDto
{
    public string SiteCode { get; set; }
}

/// <summary>
/// A SKU of a points-mall activity: how many are released, for how many points and how much money.
/// </summary>
public class ShopGoodSkuDto
{
    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuName { get; set; }

    public decimal Price { get; set; }

    public string Specifications { get; set; }

    public int Stock { get; set; }

    public int ReleaseCount { get; set; }

    public int Points { get; set; }

    public decimal Money { get; set; }
}

/// <summary>
/// A points-mall activity with its goods and their SKUs.
/// </summary>
public class GetShopPointsMallActivityResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Name { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsDirectBuy { get; set; }

    public int LimitCount { get; set; }

    public QuaviNia.XTime.Enum.Status Status { get; set; }

    public List<ShopGoodSkuDto> ShopGoodSkuDto { get; set; }
}

public class UpdateShopPointsMallActivityStatusRequestDto
{
    public QuaviNia.XTime.Enum.Status Status { get; set; }
}

/// <summary>
/// Whether the change was saved.
/// </summary>
public class ShopPointsMallActivityResultDto
{
    public bool Result { get; set; }
}

public class CreateShopPointsMallActivityResponseDto : ShopPointsMallActivityResultDto
{
}

public class UpdateShopPointsMallActivityResponseDto : ShopPointsMallActivityResultDto
{
}

public class UpdateShopPointsMallActivityStatusResponseDto : ShopPointsMallActivityResultDto
{
}
