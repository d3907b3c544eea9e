/*
 * Connects MaxFileSizeAttribute to MVC client-side validation. Unobtrusive validation reads
 * data-val-filesize as a rule named filesize, and data-val-filesize-maxsize as its maxsize
 * parameter, which carries the attribute's limit.
 */
namespace ComponentsCommon.Validation.Adapters
{
    using ComponentsCommon.Validation.Attributes;
    using Microsoft.AspNetCore.Mvc.DataAnnotations;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
    using Microsoft.Extensions.Localization;

    public class MaxFileSizeAttributeAdapter : AttributeAdapterBase<MaxFileSizeAttribute>
    {
        private readonly MaxFileSizeAttribute _attribute;
        public MaxFileSizeAttributeAdapter(MaxFileSizeAttribute attribute, IStringLocalizer stringLocalizer) : base(attribute, stringLocalizer)
        {
            _attribute = attribute;
        }

        public override void AddValidation(ClientModelValidationContext context)
        {
            var error = GetErrorMessage(context);
            // MergeAttribute adds a key only if it is not already present, so attributes the view
            // has already set keep their values.
            MergeAttribute(context.Attributes, "data-val-filesize", error);
            MergeAttribute(context.Attributes, "data-val-filesize-maxsize", _attribute.MaxFileSize.ToString());
            MergeAttribute(context.Attributes, "data-val", "true");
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
