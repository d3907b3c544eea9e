/*
 * RangeAttribute with int or double bounds. Both constructors take the error text from the same
 * ValidationMessages entry, "RangeAttribute", so the message is the same for either bound type.
 */
using ComponentsCommon.Resources;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class RangeLocalizedAttribute : RangeAttribute
    {
        public RangeLocalizedAttribute(int minimum, int maximum) : base(minimum, maximum)
        {
            this.ErrorMessageResourceName = "RangeAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
        public RangeLocalizedAttribute(double minimum, double maximum) : base(minimum, maximum)
        {
            this.ErrorMessageResourceName = "RangeAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }
}
