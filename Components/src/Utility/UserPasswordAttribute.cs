/*
 * Declares a property-only validation attribute whose failure message is read from the
 * UserPasswordAttribute entry of the ValidationMessages resources.
 */
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Resources;

namespace Components.Utility
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class UserPasswordAttribute : ValidationAttribute
    {
        public UserPasswordAttribute() : base()
        {
            ErrorMessageResourceName = "UserPasswordAttribute";
            ErrorMessageResourceType = typeof(ValidationMessages);
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext) => ValidationResult.Success;
    }
}
