/*
 * Validation attributes that accept values 8 to 10 characters long, or that match the EdrpouRnokpp
 * pattern from CommonRegex by default, with localized error messages from their base attributes.
 */
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb;

#region EDRPOU or RNOKPP length
/// <summary>
/// edrpou rnokpp length
/// </summary>
public class EdrpouRnokppLengthAttribute : StringLengthLocalizedAttribute
{
    /// <summary>
    /// The 10 goes to the base as the length limit, and the cast reaches MinimumLength on
    /// StringLengthAttribute, so only 8, 9 or 10 characters pass.
    /// </summary>
    public EdrpouRnokppLengthAttribute() : base(10)
    {
        ((StringLengthAttribute)this).MinimumLength = 8;
    }
}
#endregion

#region Regex EDRPOU or RNOKPP
/// <summary>
/// edrpou or rnokpp regex
/// </summary>
public class EdrpouRnokppRegexAttribute(
    [System.Diagnostics.CodeAnalysis.StringSyntax("Regex")]
    string pattern = CommonRegex.EdrpouRnokpp
    ) : RegexLocalizedAttribute(pattern)
{
}
#endregion
