/*
 * Holds a user's email, an optional phone number and the privacy-policy consent flags for a
 * personal-data form, validated through data annotations.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class PersonalDataModel
    {
        [RequiredLocalized]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.FieldMustBeEmail))]
        [DataType(DataType.EmailAddress)]
        [DisplayName("Ваш e-mail")]
        public string Email { get; set; }

        /// <summary>
        /// The phone must match the exact mask, spaces included, for example "+38 (050) 123 - 45 -
        /// 67". Unlike in RegisterModel, the field has no RequiredLocalized marker here.
        /// </summary>
        [RegexLocalized(@"^\+38 \(0\d{2}\) \d{3} - \d{2} - \d{2}$")]
        [DataType(DataType.PhoneNumber)]
        [DisplayName("Телефон")]
        public string Phone { get; set; }

        public bool Accepted { get; set; }

        /// <summary>
        /// Compare passes only when this flag equals Accepted. For example, with Accepted true and
        /// this box unticked, validation fails with privatePolicyNotAccepted.
        /// </summary>
        [RequiredLocalized]
        [Compare(nameof(Accepted), ErrorMessageResourceName = nameof(Resources.Models.MessagesResource.privatePolicyNotAccepted), ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        public bool AcceptPrivatePolicy { get; set; }
    }
}
