/*
 * Extends the email-verification model, which supplies Login, Code and Email, with a new password
 * and its confirmation for resetting a password by emailed code.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class ResetPasswordEmailModel : VerifyByEmailModel
    {
        [RequiredLocalized]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        [DataType(DataType.Password)]
        [Display(Name = "Пароль")]
        public string Password { get; set; }

        /// <summary>
        /// Compare requires this field to equal Password character for character. It also carries
        /// the same 7 to 50 length bounds.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Підтвердження паролю")]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.passConfirm), ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        public string ConfirmPassword { get; set; }
    }
}
