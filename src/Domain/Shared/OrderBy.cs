using QuaviNia.XTime.ShopGoods.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.Domain.Shared;

/// <summary>
/// One key of a list's order; the repository that takes a list of them knows which key each position sorts by.
/// </summary>
public class OrderBy<TEntity, TKey> where TEntity : IEntity<TKey>
{
    public OrderByType Type { get; set; }
}
