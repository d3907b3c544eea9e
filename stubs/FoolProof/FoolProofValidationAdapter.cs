// Stands in for the FoolProof.Core package (not served): the MVC adapter that writes the
// client-side validation attributes of a ModelAwareValidationAttribute.
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.Localization;

namespace FoolProof.Core;

public class FoolProofValidationAdapter : AttributeAdapterBase<ModelAwareValidationAttribute>
{
    public FoolProofValidationAdapter(ModelAwareValidationAttribute attribute, IStringLocalizer stringLocalizer)
        : base(attribute, stringLocalizer)
    {
    }

    public override void AddValidation(ClientModelValidationContext context)
    {
        var rule = "data-val-" + Attribute.ClientTypeName;
        context.Attributes.TryAdd("data-val", "true");
        context.Attributes.TryAdd(rule, GetErrorMessage(context));
        context.Attributes.TryAdd(rule + "-dependentproperty", Attribute.OtherProperty);
    }

    public override string GetErrorMessage(ModelValidationContextBase validationContext)
        => GetErrorMessage(validationContext.ModelMetadata, validationContext.ModelMetadata.GetDisplayName());
}
