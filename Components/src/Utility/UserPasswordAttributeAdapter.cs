/*
 * Emits client-side validation attributes for UserPasswordAttribute. It copies the Identity
 * password policy configured for UserManager<CustomUser> into data-val-pwd-* HTML attributes, so a
 * browser script can check the password against the same configured limits.
 */
using ComponentsCommon.Services.Identity.Models;

using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Components.Utility
{
    public class UserPasswordAttributeAdapter(UserPasswordAttribute attribute, IStringLocalizer stringLocalizer) : AttributeAdapterBase<UserPasswordAttribute>(attribute, stringLocalizer)
    {
        public override void AddValidation(ClientModelValidationContext context)
        {
            // The manager is resolved from the request's services on every call, so the emitted
            // rules follow the current Identity options. GetRequiredService throws if
            // UserManager<CustomUser> is not registered.
            var userManager = context.ActionContext.HttpContext.RequestServices.GetRequiredService<UserManager<CustomUser>>();
            if (userManager != null)
            {
                var errorMessage = GetErrorMessage(context);
                // MergeAttribute adds a key only when it is not already present. A value set
                // earlier for the same key is kept.
                MergeAttribute(context.Attributes, "data-val-pwd", errorMessage);
                MergeAttribute(context.Attributes, "data-val-pwd-required-length", userManager.Options.Password.RequiredLength.ToString());
                MergeAttribute(context.Attributes, "data-val-pwd-required-unique-chars", userManager.Options.Password.RequiredUniqueChars.ToString());
                // Boolean options are written as "1" or "0". For example, RequireNonAlphanumeric
                // true gives data-val-pwd-require-non-alphanumeric="1".
                MergeAttribute(context.Attributes, "data-val-pwd-require-non-alphanumeric", userManager.Options.Password.RequireNonAlphanumeric ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-lowercase", userManager.Options.Password.RequireLowercase ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-uppercase", userManager.Options.Password.RequireUppercase ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-digit", userManager.Options.Password.RequireDigit ? "1" : "0");
                // Setting data-val to "true" turns on unobtrusive validation for the element.
                MergeAttribute(context.Attributes, "data-val", "true");
            }
        }
        /// <summary>
        /// Builds the message from the property's model metadata, using the localizer passed to the
        /// constructor, with no extra format arguments.
        /// </summary>
        public override string GetErrorMessage(ModelValidationContextBase validationContext) => GetErrorMessage(validationContext.ModelMetadata);
    }
}
