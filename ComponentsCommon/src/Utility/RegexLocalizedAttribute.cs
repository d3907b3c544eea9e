/*
 * RegularExpressionAttribute whose error text comes from the ValidationMessages entry
 * "RegularExpressionAttribute". The pattern must match the whole value.
 */
using ComponentsCommon.Resources;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class RegexLocalizedAttribute : RegularExpressionAttribute
    {
        public RegexLocalizedAttribute([System.Diagnostics.CodeAnalysis.StringSyntax("Regex")] string pattern) : base(pattern)
        {
            this.ErrorMessageResourceName = "RegularExpressionAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }
}
