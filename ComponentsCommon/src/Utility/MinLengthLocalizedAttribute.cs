/*
 * MinLengthAttribute whose error text comes from the ValidationMessages entry "MinLengthAttribute"
 * instead of the built-in message.
 */
using ComponentsCommon.Resources;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class MinLengthLocalizedAttribute : MinLengthAttribute
    {
        public MinLengthLocalizedAttribute(int length) : base(length)
        {
            this.ErrorMessageResourceName = "MinLengthAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }
}
