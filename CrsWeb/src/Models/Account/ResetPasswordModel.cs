/*
 * Extends the phone-verification model, which supplies Phone and Code, with a new password and its
 * confirmation for resetting a password by phone code.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class ResetPasswordModel : VerifyPhoneNumberModel
    {
        [RequiredLocalized]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Compare requires this field to equal Password exactly. It also repeats the 7 to 50
        /// length bounds.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "ConfirmPassword")]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.passConfirm), ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        public string ConfirmPassword { get; set; }
    }
}
