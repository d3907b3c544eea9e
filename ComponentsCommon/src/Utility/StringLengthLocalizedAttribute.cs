/*
 * StringLengthAttribute whose error text comes from the ValidationMessages entry
 * "StringLengthAttribute". MinimumLength must be set separately to enforce a lower bound.
 */
using ComponentsCommon.Resources;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class StringLengthLocalizedAttribute : StringLengthAttribute
    {
        public StringLengthLocalizedAttribute(int maximumLength) : base(maximumLength)
        {
            this.ErrorMessageResourceName = "StringLengthAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }
}
