namespace Dapper.Contrib.Extensions;

/// <summary>
/// Specifies property is not to be used INSERT or UPDATE queries.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ComputedAttribute : Attribute
{
}
