using System.Linq.Expressions;

namespace QuaviNia.XTime.Helper;

/// <summary>
/// Builds a query filter from conditions added one by one.
/// </summary>
public static class FilterConditionExpressionBuilder<T>
{
    /// <summary>
    /// The filter that lets everything through.
    /// </summary>
    public static Expression<Func<T, bool>> True() => _ => true;
}

public static class FilterConditionExpressionExtensions
{
    /// <summary>
    /// Both filters, as one filter a query provider can translate.
    /// </summary>
    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
    {
        var parameter = left.Parameters[0];
        var rightBody = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
        return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, rightBody), parameter);
    }

    private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
    }
}
