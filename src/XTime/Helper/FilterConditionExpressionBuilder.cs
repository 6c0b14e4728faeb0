using System.Linq.Expressions;

namespace QuaviNia.XTime.Helper;

/// <summary>
/// Starts a query filter that conditions are added to one by one (System.Linq.PredicateBuilder.And).
/// </summary>
public static class FilterConditionExpressionBuilder<T>
{
    /// <summary>
    /// The filter that lets everything through.
    /// </summary>
    public static Expression<Func<T, bool>> True() => _ => true;
}
