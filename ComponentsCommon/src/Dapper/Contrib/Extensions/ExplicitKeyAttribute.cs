namespace Dapper.Contrib.Extensions;

/// <summary>
/// Specifies explicitly that a property is not to be used as an Identity or KeyField
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExplicitKeyAttribute : Attribute;
