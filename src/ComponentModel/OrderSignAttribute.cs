namespace QuaviNia.XTime.Shop.ComponentModel;

/// <summary>
/// Marks a method that places an order: it needs the order sign (the __sosign header) that
/// OrderSignGenerateFunctionAsync gave the buyer, once.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class OrderSignAttribute : Attribute
{
}
