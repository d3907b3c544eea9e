/*
 * Connects FileTypeAttribute to MVC client-side validation. When a field is rendered,
 * AddValidation adds unobtrusive data-val attributes carrying the error text and the allowed
 * extensions. It also adds an HTML accept attribute so the browser's file picker offers the same
 * types.
 */
using ComponentsCommon.Validation.Attributes;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.Localization;

namespace ComponentsCommon.Validation.Adapters
{
    public class FileTypeAttributeAdapter : AttributeAdapterBase<FileTypeAttribute>
    {
        private readonly FileTypeAttribute _attribute;
        public FileTypeAttributeAdapter(FileTypeAttribute attribute, IStringLocalizer stringLocalizer) : base(attribute, stringLocalizer)
        {
            _attribute = attribute;
        }

        public override void AddValidation(ClientModelValidationContext context)
        {
            var error = this.GetErrorMessage(context);
            var acceptTypes = _attribute.GetExtensions();
            // MergeAttribute adds a key only if it is not already present, so attributes the view
            // has already set keep their values.
            MergeAttribute(context.Attributes, "data-val-fileextension", error);
            MergeAttribute(context.Attributes, "data-val-fileextension-extensions", acceptTypes);
            MergeAttribute(context.Attributes, "data-val", "true");
            MergeAttribute(context.Attributes, "accept", acceptTypes);
        }

        protected override string GetErrorMessage(ModelMetadata modelMetadata, params object[] arguments)
        {
            return base.GetErrorMessage(modelMetadata, arguments);
        }

        public override string GetErrorMessage(ModelValidationContextBase validationContext)
        {
            // Builds the message from the attribute with the property's display name, not through
            // the IStringLocalizer given to the base class.
            return _attribute.GetErrorMessage(validationContext.ModelMetadata.GetDisplayName());
        }
    }
}
