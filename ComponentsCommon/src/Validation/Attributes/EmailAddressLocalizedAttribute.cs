namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// This attribute used for checking Email property to fit pattern.
/// </summary>
public class EmailAddressLocalizedAttribute : RegularExpressionAttribute
{
    /// <summary>
    /// Rejects two consecutive dots, underscores or hyphens anywhere; the domain must end in a
    /// letter-only label of two or more letters.
    /// </summary>
    public EmailAddressLocalizedAttribute() : base("^(?!.*[\\._-]{2,})[a-zA-Z0-9]+([._-][a-zA-Z0-9]+)*@[a-zA-Z0-9]+([.-][a-zA-Z0-9]+)*\\.[a-zA-Z]{2,}$")
    {
        ErrorMessageResourceName = "FieldMustBeEmail";
        ErrorMessageResourceType = typeof(Resources.ValidationMessages);
    }
}
