/*
 * Carries the sign-up form fields: name, email, phone and a password entered twice. Consent is
 * given as a pair of flags that must agree. Every text field is marked RequiredLocalized except
 * ConfirmPassword. Length caps are 50 characters, and passwords also need at least 7.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class RegisterModel
    {
        [RequiredLocalized]
        [Display(Name = "Name")]
        [MaxLengthLocalized(50)]
        public string Name { get; set; }

        [RequiredLocalized]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.FieldMustBeEmail))]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email")]
        [MaxLengthLocalized(50)]
        public string Email { get; set; }

        /// <summary>
        /// The phone must match the mask exactly, spaces included, for example "+38 (050) 123 - 45
        /// - 67". Any other spacing or digit count fails.
        /// </summary>
        [RequiredLocalized]
        [RegexLocalized(@"^\+38 \(0\d{2}\) \d{3} - \d{2} - \d{2}$")]
        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Phone")]
        [MaxLengthLocalized(50)]
        public string Phone { get; set; }

        [RequiredLocalized]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// This field has no RequiredLocalized marker of its own. Compare rejects it unless it
        /// equals Password, so a blank confirmation fails whenever Password is filled.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "ConfirmPassword")]
        [Compare(nameof(Password), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.passConfirm), ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        [MinLengthLocalized(7)]
        [MaxLengthLocalized(50)]
        public string ConfirmPassword { get; set; }

        public bool Accepted { get; set; }

        /// <summary>
        /// Validation fails with privatePolicyNotAccepted whenever this flag differs from Accepted.
        /// </summary>
        [RequiredLocalized]
        [Compare(nameof(Accepted), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.privatePolicyNotAccepted), ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        public bool AcceptPrivatePolicy { get; set; }
    }
}
