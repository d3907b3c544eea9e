namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// This class is a localized version of the MaxLengthAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class MaxLengthLocalizedAttribute : MaxLengthAttribute
{
    public MaxLengthLocalizedAttribute(int length) : base(length)
    {
        ErrorMessageResourceName = "MaxLengthAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}

/// <summary>
/// This class is a localized version of the MinLengthAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class MinLengthLocalizedAttribute : MinLengthAttribute
{
    public MinLengthLocalizedAttribute(int length) : base(length)
    {
        ErrorMessageResourceName = "MinLengthAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}

/// <summary>
/// This class is a localized version of the RangeAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class RangeLocalizedAttribute : RangeAttribute
{
    public RangeLocalizedAttribute(int minimum, int maximum) : base(minimum, maximum)
    {
        ErrorMessageResourceName = "RangeAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }

    public RangeLocalizedAttribute(double minimum, double maximum) : base(minimum, maximum)
    {
        ErrorMessageResourceName = "RangeAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}

/// <summary>
/// This class is a localized version of the RegularExpressionAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class RegexLocalizedAttribute : RegularExpressionAttribute
{
    public RegexLocalizedAttribute([StringSyntax(StringSyntaxAttribute.Regex)] string pattern) : base(pattern)
    {
        ErrorMessageResourceName = "RegularExpressionAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}

/// <summary>
/// This class is a localized version of the RequiredAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class RequiredLocalizedAttribute : RequiredAttribute
{
    public RequiredLocalizedAttribute()
    {
        ErrorMessageResourceName = "RequiredAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}

/// <summary>
/// This class is a localized version of the RequiredAttribute for no empty collections.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class RequiredCollectionAttribute : RequiredLocalizedAttribute
{
    /// <summary>
    /// Valid only when value is an enumerable with at least one element; null or a non-enumerable
    /// value gives a null enumerator and fails.
    /// </summary>
    public override bool IsValid(object? value) => new List<System.Collections.IEnumerator?>() { (value as System.Collections.IEnumerable)?.GetEnumerator() }.TrueForAll(x => x?.MoveNext() ?? false);
}

/// <summary>
/// This class is a localized version of the StringLengthAttribute.
/// Instead of using raw string literals, it uses a central ResourceManager
/// to retrieve error messages that are translated across different cultures.
/// It supports localization in both server and client side.
/// </summary>
public class StringLengthLocalizedAttribute : StringLengthAttribute
{
    public StringLengthLocalizedAttribute(int maximumLength)
        : base(maximumLength)
    {
        ErrorMessageResourceName = "StringLengthAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}
