/*
 * Carries a verification code plus the login and email it belongs to. Only Code is marked
 * RequiredLocalized, and the other two fields are just length-capped.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Account
{
    public class VerifyByEmailModel
    {
        [Display(Name = "Login")]
        [MaxLengthLocalized(50)]
        public string Login { get; set; }

        [RequiredLocalized]
        [Display(Name = "Code")]
        public string Code { get; set; }

        [MaxLengthLocalized(100)]
        public string Email { get; set; }
    }
}
