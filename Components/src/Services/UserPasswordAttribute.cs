/*
 * Declares a password marker attribute and its client adapter. The attribute's server check always
 * succeeds, so its rules live only in the attributes the adapter emits. On each render the adapter
 * resolves UserManager<CustomUser> from the request's services and copies its password options
 * into data-val-pwd-* attributes. This way the client rules follow the same configured options
 * that the user manager holds.
 */
#pragma warning disable CS1591

using ComponentsCommon.Services.Identity;

using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

using System.ComponentModel.DataAnnotations;

using static Microsoft.AspNetCore.Mvc.DataAnnotations.ValidationAttributeAdapter<Components.Services.UserPasswordAttribute>;

namespace Components.Services
{
    /// <summary>
    /// Exists only to mark a property so UserPasswordAttributeAdapter is applied to it.
    /// </summary>
    public class UserPasswordAttribute : ValidationAttribute
    {
        /// <summary>
        /// Returns Success for any value, null included, so this attribute never adds a server-side
        /// model error.
        /// </summary>
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext) => ValidationResult.Success;
    }

    public class UserPasswordAttributeAdapter : AttributeAdapterBase<UserPasswordAttribute>
    {
        public UserPasswordAttributeAdapter(UserPasswordAttribute attribute, IStringLocalizer stringLocalizer)
            : base(attribute, stringLocalizer)
        {
        }

        public override void AddValidation(ClientModelValidationContext context)
        {
            // Resolved per request; GetRequiredService throws if no UserManager<CustomUser> is
            // registered.
            var userManager = context.ActionContext.HttpContext.RequestServices.GetRequiredService<UserManager<CustomUser>>();
            if (userManager != null)
            {
                var msg = GetErrorMessage(context);
                MergeAttribute(context.Attributes, "data-val-pwd", msg);
                // Numeric options are written as plain integers, e.g. RequiredLength 8 becomes
                // "8".
                MergeAttribute(context.Attributes, "data-val-pwd-required-length", userManager.Options.Password.RequiredLength.ToString());
                MergeAttribute(context.Attributes, "data-val-pwd-required-unique-chars", userManager.Options.Password.RequiredUniqueChars.ToString());
                // Boolean options are encoded as "1" or "0" rather than "true" or "false".
                MergeAttribute(context.Attributes, "data-val-pwd-require-non-alphanumeric", userManager.Options.Password.RequireNonAlphanumeric ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-lowercase", userManager.Options.Password.RequireLowercase ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-uppercase", userManager.Options.Password.RequireUppercase ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val-pwd-require-digit", userManager.Options.Password.RequireDigit ? "1" : "0");
                MergeAttribute(context.Attributes, "data-val", "true");
            }
        }

        protected override string GetErrorMessage(ModelMetadata modelMetadata, params object[] arguments)
        {
            return base.GetErrorMessage(modelMetadata, arguments);
        }

        /// <summary>
        /// Uses the base adapter's message formatting with no extra arguments, whereas the two file
        /// adapters ask their attribute directly.
        /// </summary>
        public override string GetErrorMessage(ModelValidationContextBase validationContext) => GetErrorMessage(validationContext.ModelMetadata, Array.Empty<object>());
    }
}
