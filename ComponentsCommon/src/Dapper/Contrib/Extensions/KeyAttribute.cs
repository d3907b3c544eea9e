namespace Dapper.Contrib.Extensions;

/// <summary>
/// Specifies that a property is to be used as an explicit Key (or Primary Key) field
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class KeyAttribute : Attribute;
