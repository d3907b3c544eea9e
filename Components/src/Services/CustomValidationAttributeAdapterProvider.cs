/*
 * Chooses the adapter that turns a validation attribute into client-side validation metadata. Four
 * custom attribute types get their own adapters, and every other attribute falls back to the
 * standard ASP.NET Core provider.
 */
using ComponentsCommon.Validation.Adapters;
using ComponentsCommon.Validation.Attributes;

using FoolProof.Core;

using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.Extensions.Localization;

using System.ComponentModel.DataAnnotations;
using Components.Utility;

namespace Components.Services
{
    public class CustomValidationAttributeAdapterProvider : IValidationAttributeAdapterProvider
    {
        /// <summary>
        /// This is created once per provider instance and is reached only when none of the custom
        /// type checks match.
        /// </summary>
        private readonly IValidationAttributeAdapterProvider _baseProvider = new ValidationAttributeAdapterProvider();
        /// <summary>
        /// The type tests run top to bottom and the first match wins. An attribute deriving from
        /// ModelAwareValidationAttribute therefore gets the FoolProof adapter even if it also
        /// matches a later type.
        /// </summary>
        public IAttributeAdapter GetAttributeAdapter(ValidationAttribute attribute, IStringLocalizer stringLocalizer) => attribute is ModelAwareValidationAttribute _attrValid
            ? new FoolProofValidationAdapter(_attrValid, stringLocalizer)
            : attribute is MaxFileSizeAttribute _attrSize
            ? new MaxFileSizeAttributeAdapter(attribute as MaxFileSizeAttribute, stringLocalizer)
            : attribute is FileTypeAttribute _attrType
            ? new FileTypeAttributeAdapter(attribute as FileTypeAttribute, stringLocalizer)
            : attribute is UserPasswordAttribute _attrUserPwd
            ? new UserPasswordAttributeAdapter(attribute as UserPasswordAttribute, stringLocalizer)
            : _baseProvider.GetAttributeAdapter(attribute, stringLocalizer);
    }
}
