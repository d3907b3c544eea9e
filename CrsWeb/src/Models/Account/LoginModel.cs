/*
 * Binds and validates the email and password of a login form. Both fields are marked
 * RequiredLocalized and capped at 100 and 50 characters.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class LoginModel
    {
        /// <summary>
        /// EmailAddress checks the address format and takes its error text from
        /// MessagesResource.FieldMustBeEmail. DataType is only a rendering hint and does not
        /// validate.
        /// </summary>
        [RequiredLocalized]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.FieldMustBeEmail))]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email")]
        [MaxLengthLocalized(100)]
        public string Email { get; set; }

        [RequiredLocalized]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        [MaxLengthLocalized(50)]
        public string Password { get; set; }
    }
}
