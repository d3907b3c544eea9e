/*
 * Carries the phone number and the code sent to it. Both are marked RequiredLocalized, and the
 * phone is capped at 50 characters.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class VerifyPhoneNumberModel
    {
        [RequiredLocalized]
        [Display(Name = "Phone")]
        [MaxLengthLocalized(50)]
        public string Phone { get; set; }

        [RequiredLocalized]
        [Display(Name = "Code")]
        public string Code { get; set; }
    }
}
