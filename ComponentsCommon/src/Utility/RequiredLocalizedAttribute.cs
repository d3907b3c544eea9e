/*
 * Required check with a localized message from ValidationMessages, plus a collection variant that
 * passes only when the value yields at least one item.
 */
using ComponentsCommon.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    public class RequiredLocalizedAttribute : RequiredAttribute
    {
        public RequiredLocalizedAttribute() : base()
        {
            this.ErrorMessageResourceName = "RequiredAttribute";
            this.ErrorMessageResourceType = typeof(ValidationMessages);
        }
    }

    public class RequiredCollectionAttribute : RequiredLocalizedAttribute
    {
        public override bool IsValid(object value)
        {
            // Null and non-enumerable values fail. A string counts as enumerable, so any non-empty
            // string passes.
            return (value as System.Collections.IEnumerable)?.GetEnumerator().MoveNext() ?? false;
        }
    }
}
