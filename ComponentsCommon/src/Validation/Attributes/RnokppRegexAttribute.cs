namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// This attribute used for check RNOKPP property to fit pattern.
/// </summary>
public class RnokppRegexAttribute : RegularExpressionAttribute
{
    /// <summary>
    /// Accepts exactly 10 digits, or two listed Cyrillic capitals followed by six digits.
    /// </summary>
    public RnokppRegexAttribute([StringSyntax(StringSyntaxAttribute.Regex)] string pattern = "^([0-9]{10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$") : base(pattern)
    {
        ErrorMessageResourceName = "RnokppRegexAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}
