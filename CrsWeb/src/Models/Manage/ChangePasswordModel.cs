/*
 * Form model for changing a password. The current and new passwords are both required and must be
 * 7 to 100 characters long.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Manage
{
    public class ChangePasswordModel
    {
        [RequiredLocalized()]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(100)]
        [DataType(DataType.Password)]
        [Display(Name = "CurrentPassword")]
        public string CurrentPassword { get; set; }

        [RequiredLocalized()]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(100)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Has no required or length attribute; Compare against Password is its only check. That
        /// check fails whenever the two values differ, including when the confirmation is missing.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "ConfirmPassword")]
        [Compare("Password", ErrorMessageResourceName = "passConfirm", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        public string? ConfirmPassword { get; set; }
    }
}
