/*
 * Form model for changing a key's password. Its attributes require the current and new passwords
 * and limit the new one to 3–8 characters. They also make the confirmation match the new password,
 * with labels and messages taken from localized resources.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Components.Models
{
    /// <summary>
    /// Form for setting a new password on a key kept in the SmartId storage: the current password
    /// and the new one twice.
    /// </summary>
    public class ChangeSmartIdPasswordModel
    {
        [RequiredLocalized()]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.secretKeyPassword))]
        public string KeyPassword { get; set; }

        /// <summary>
        /// With maximum 8 and MinimumLength 3, a 9-character password fails and 3 to 8 characters
        /// pass.
        /// </summary>
        [RequiredLocalized()]
        [StringLengthLocalized(8, MinimumLength = 3)]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.newPassword))]
        public string Password { get; set; }

        /// <summary>
        /// Not marked required, but Compare fails whenever this differs from Password, including
        /// when it is null.
        /// </summary>
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.confirmPassword))]
        [Compare(nameof(Password), ErrorMessageResourceType = typeof(ComponentsCommon.Resources.ValidationMessages),
        ErrorMessageResourceName = nameof(ComponentsCommon.Resources.ValidationMessages.PasswordsDoNotMatch))]
        public string ConfirmPassword { get; set; }
    }
}
