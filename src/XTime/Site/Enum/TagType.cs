namespace QuaviNia.XTime.Site.Enum;

/// <summary>
/// What a site tag labels (Tags.Type).
/// </summary>
public enum TagType
{
    /// <summary>Goods.</summary>
    商品标签 = 1,

    Product = 商品标签
}
