/*
 * Form model for changing the password of a secret key. It carries the key data, the key's current
 * password and the new password typed twice, with localized labels and messages.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Components.Models
{
    public class ChangeKeyPasswordModel
    {
        /// <summary>
        /// The new password must be present and 3 to 8 characters long, so "abc" passes while "ab"
        /// or "abcdefghi" fails.
        /// </summary>
        [RequiredLocalized()]
        [StringLengthLocalized(8, MinimumLength = 3)]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.newPassword))]
        public string Password { get; set; }

        /// <summary>
        /// This field is not marked required, yet the comparison still rejects an empty value
        /// whenever Password is filled, since null does not equal the entered text.
        /// </summary>
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.confirmPassword))]
        [Compare(nameof(Password), ErrorMessageResourceType = typeof(ComponentsCommon.Resources.ValidationMessages),
        ErrorMessageResourceName = nameof(ComponentsCommon.Resources.ValidationMessages.PasswordsDoNotMatch))]
        public string ConfirmPassword { get; set; }

        [RequiredLocalized()]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.secretKey))]
        public string KeyData { get; set; }

        [RequiredLocalized()]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.secretKeyPassword))]
        public string KeyPassword { get; set; }
    }
}
