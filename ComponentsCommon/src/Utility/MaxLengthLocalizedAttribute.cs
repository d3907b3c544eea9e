/*
 * MaxLengthAttribute whose error text comes from the ValidationMessages entry "MaxLengthAttribute"
 * instead of the built-in message.
 */
using ComponentsCommon.Resources;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class MaxLengthLocalizedAttribute : MaxLengthAttribute
    {
        public MaxLengthLocalizedAttribute(int length) : base(length)
        {
            this.ErrorMessageResourceName = "MaxLengthAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }
}
