namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// This attribute used for checking length of ENRPOU/RNOKPP property.
/// </summary>
public class EdrpouRnokppLengthAttribute : StringLengthLocalizedAttribute
{
    public EdrpouRnokppLengthAttribute() : base(10)
    {
        // Together with the base maximum this allows 8 to 10 characters.
        MinimumLength = 8;
    }
}
