namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// This attribute used for checking ENRPOU/RNOKPP property to fit pattern.
/// </summary>
public class EdrpouRnokppRegexAttribute : RegularExpressionAttribute
{
    /// <summary>
    /// Accepts 8 to 10 digits, or two listed Cyrillic capitals followed by six digits.
    /// </summary>
    public EdrpouRnokppRegexAttribute([StringSyntax(StringSyntaxAttribute.Regex)] string pattern = "^([0-9]{8,10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$") : base(pattern)
    {
        ErrorMessageResourceName = "EdrpouRnokppRegexAttribute";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}
