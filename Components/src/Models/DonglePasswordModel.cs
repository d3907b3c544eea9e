/*
 * Form model for setting a new password on protected media. It holds the media, its current
 * password, an admin password, an old password and the new password entered twice. The constructor
 * flag Init decides which heading Title shows: the cleanup text when true, the password-change
 * text otherwise.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Components.Models
{
    public class DonglePasswordModel
    {
        public string Title { get; set; }

        /// <summary>
        /// The new password must be 1 to 12 characters, and ConfirmPassword below must equal it.
        /// </summary>
        [RequiredLocalized()]
        [StringLengthLocalized(12, MinimumLength = 1)]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.newPassword))]
        public string Password { get; set; }

        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.confirmPassword))]
        [Compare(nameof(Password), ErrorMessageResourceType = typeof(ComponentsCommon.Resources.ValidationMessages),
            ErrorMessageResourceName = nameof(ComponentsCommon.Resources.ValidationMessages.PasswordsDoNotMatch))]
        public string ConfirmPassword { get; set; }

        [RequiredLocalized()]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.protectedMedia))]
        public string Dongle { get; set; }

        [RequiredLocalized()]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.passwordProtectedMedia))]
        public string DonglePassword { get; set; }

        /// <summary>
        /// This has the same 1 to 12 character limit as the new password, while DonglePassword
        /// above has no length limit.
        /// </summary>
        [RequiredLocalized()]
        [StringLengthLocalized(12, MinimumLength = 1)]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.passwordProtectedMedia))]
        public string AdminPassword { get; set; }

        [RequiredLocalized()]
        [StringLengthLocalized(12, MinimumLength = 1)]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.password))]
        public string OldPassword { get; set; }

        public bool Init { get; set; }

        /// <summary>
        /// Title is resolved only here, so setting Init afterwards leaves the heading unchanged.
        /// </summary>
        public DonglePasswordModel(bool init = false)
        {
            Init = init;
            Title = Init ? ComponentsCommon.Resources.Crypto.completeCleaning : ComponentsCommon.Resources.Crypto.changingThePassword;
        }
    }
}
