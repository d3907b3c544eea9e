/*
 * Connects FormFileExtensionsAttribute to MVC client-side validation. When a field is rendered,
 * AddValidation writes the error message and the allowed extensions into data-val attributes for
 * browser-side script to read. The message comes from the attribute's own GetErrorMessage, given
 * the property's display name, not from the base adapter's formatting.
 */
#pragma warning disable CS1591

using ComponentsCommon.Utility;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.Localization;

using static Microsoft.AspNetCore.Mvc.DataAnnotations.ValidationAttributeAdapter<ComponentsCommon.Utility.FormFileExtensionsAttribute>;

namespace Components.Services
{
    public class FormFileExtensionsAttributeAdapter : AttributeAdapterBase<FormFileExtensionsAttribute>
    {
        /// <summary>
        /// Held so AddValidation and GetErrorMessage can reach Extensions and the attribute's own
        /// message method.
        /// </summary>
        private FormFileExtensionsAttribute _attribute;

        public FormFileExtensionsAttributeAdapter(FormFileExtensionsAttribute attribute, IStringLocalizer stringLocalizer)
            : base(attribute, stringLocalizer)
        {
            _attribute = attribute;
        }

        public override void AddValidation(ClientModelValidationContext context)
        {
            var msg = GetErrorMessage(context);
            MergeAttribute(context.Attributes, "data-val-fileextension", msg);
            // Extensions are comma-joined, so ".jpg" and ".png" become ".jpg,.png"; MergeAttribute
            // leaves an existing key unchanged.
            MergeAttribute(context.Attributes, "data-val-fileextension-extensions", string.Join(',', _attribute.Extensions));
            MergeAttribute(context.Attributes, "data-val", "true");
        }

        protected override string GetErrorMessage(ModelMetadata modelMetadata, params object[] arguments)
        {
            return base.GetErrorMessage(modelMetadata, arguments);
        }

        public override string GetErrorMessage(ModelValidationContextBase validationContext)
        {
            // The display name falls back to the property name when none is set.
            return _attribute.GetErrorMessage(validationContext.ModelMetadata.GetDisplayName());
        }
    }
}
