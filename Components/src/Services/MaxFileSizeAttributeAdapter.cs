/*
 * Connects MaxFileSizeAttribute to MVC client-side validation. AddValidation writes the error
 * message and the size limit into data-val-filesize attributes on the rendered input. The message
 * text is built by the attribute itself from the property's display name, so client and attribute
 * share one wording.
 */
#pragma warning disable CS1591

using ComponentsCommon.Utility;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.Localization;

using static Microsoft.AspNetCore.Mvc.DataAnnotations.ValidationAttributeAdapter<ComponentsCommon.Utility.MaxFileSizeAttribute>;

namespace Components.Services
{
    public class MaxFileSizeAttributeAdapter : AttributeAdapterBase<MaxFileSizeAttribute>
    {
        /// <summary>
        /// Held so AddValidation can read MaxFileSize and GetErrorMessage can call the attribute's
        /// message method.
        /// </summary>
        private MaxFileSizeAttribute _attribute;

        public MaxFileSizeAttributeAdapter(MaxFileSizeAttribute attribute, IStringLocalizer stringLocalizer)
            : base(attribute, stringLocalizer)
        {
            _attribute = attribute;
        }

        public override void AddValidation(ClientModelValidationContext context)
        {
            var msg = GetErrorMessage(context);
            MergeAttribute(context.Attributes, "data-val-filesize", msg);
            // The limit is written as MaxFileSize's string form, in whatever unit the attribute
            // stores.
            MergeAttribute(context.Attributes, "data-val-filesize-maxsize", _attribute.MaxFileSize.ToString());
            // data-val="true" switches unobtrusive client validation on for this element; an
            // existing value is not overwritten.
            MergeAttribute(context.Attributes, "data-val", "true");
        }

        protected override string GetErrorMessage(ModelMetadata modelMetadata, params object[] arguments)
        {
            return base.GetErrorMessage(modelMetadata, arguments);
        }

        public override string GetErrorMessage(ModelValidationContextBase validationContext)
        {
            return _attribute.GetErrorMessage(validationContext.ModelMetadata.GetDisplayName());
        }
    }
}
