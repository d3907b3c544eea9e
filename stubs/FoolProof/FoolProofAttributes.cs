// Stands in for the FoolProof.Core package (not served): validation attributes that check a
// property against another property of the same model (RequiredIf, RequiredIfTrue, NotEqualTo).
// Only the members the project calls; the other property is read by reflection from
// ValidationContext.ObjectInstance.
using System;
using System.ComponentModel.DataAnnotations;

namespace FoolProof.Core;

public enum Operator
{
    EqualTo,
    NotEqualTo
}

/// <summary>
/// A validation attribute that needs the whole model (the container) to decide.
/// </summary>
public abstract class ModelAwareValidationAttribute : ValidationAttribute
{
    protected ModelAwareValidationAttribute() { }

    protected ModelAwareValidationAttribute(string errorMessage) : base(errorMessage) { }

    /// <summary>Name of the other property the rule reads (client rules carry it).</summary>
    public abstract string OtherProperty { get; }

    /// <summary>Rule name for client validation, e.g. "requiredif".</summary>
    public virtual string ClientTypeName => GetType().Name.Replace("Attribute", "").ToLowerInvariant();

    public abstract bool IsValid(object value, object container);

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (IsValid(value, validationContext.ObjectInstance))
            return ValidationResult.Success;
        var members = validationContext.MemberName != null ? new[] { validationContext.MemberName } : null;
        return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), members);
    }

    protected static object GetPropertyValue(object container, string propertyName)
    {
        var property = container?.GetType().GetProperty(propertyName)
            ?? throw new ArgumentException($"Property {propertyName} not found", nameof(propertyName));
        return property.GetValue(container);
    }

    protected static bool AreEqual(object left, object right)
    {
        if (left == null || right == null)
            return left == null && right == null;
        if (left.Equals(right))
            return true;
        var type = Nullable.GetUnderlyingType(left.GetType()) ?? left.GetType();
        try
        {
            var converted = type.IsEnum ? Enum.ToObject(type, right) : Convert.ChangeType(right, type);
            return left.Equals(converted);
        }
        catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            return false;
        }
    }

    protected static bool HasValue(object value)
        => value != null && !(value is string s && string.IsNullOrWhiteSpace(s));
}

/// <summary>
/// The value is required when the dependent property compares to dependentValue by the operator.
/// </summary>
public class RequiredIfAttribute : ModelAwareValidationAttribute
{
    public RequiredIfAttribute(string dependentProperty, Operator @operator, object dependentValue)
    {
        DependentProperty = dependentProperty;
        Operator = @operator;
        DependentValue = dependentValue;
    }

    public RequiredIfAttribute(string dependentProperty, Operator @operator, object dependentValue, string errorMessage)
        : base(errorMessage)
    {
        DependentProperty = dependentProperty;
        Operator = @operator;
        DependentValue = dependentValue;
    }

    public RequiredIfAttribute(string dependentProperty, object dependentValue)
        : this(dependentProperty, Operator.EqualTo, dependentValue)
    {
    }

    public string DependentProperty { get; }
    public Operator Operator { get; }
    public object DependentValue { get; }

    public override string OtherProperty => DependentProperty;

    public override bool IsValid(object value, object container)
    {
        var equal = AreEqual(GetPropertyValue(container, DependentProperty), DependentValue);
        var required = Operator == Operator.EqualTo ? equal : !equal;
        return !required || HasValue(value);
    }
}

/// <summary>
/// The value is required when the dependent property is true.
/// </summary>
public class RequiredIfTrueAttribute : RequiredIfAttribute
{
    public RequiredIfTrueAttribute(string dependentProperty) : base(dependentProperty, Operator.EqualTo, true)
    {
    }
}

/// <summary>
/// The value must differ from the value of another property. An empty value is left to Required.
/// </summary>
public class NotEqualToAttribute : ModelAwareValidationAttribute
{
    public NotEqualToAttribute(string otherProperty)
    {
        DependentProperty = otherProperty;
    }

    public string DependentProperty { get; }

    public override string OtherProperty => DependentProperty;

    public override bool IsValid(object value, object container)
        => value == null || !AreEqual(value, GetPropertyValue(container, DependentProperty));
}
