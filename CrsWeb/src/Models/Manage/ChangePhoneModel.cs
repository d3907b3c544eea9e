/*
 * Form model for changing a phone number. The new number is required and must differ from
 * OldPhone, which is there only for that comparison.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using FoolProof.Core;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Manage
{
    public class ChangePhoneModel
    {
        /// <summary>
        /// DataType only marks the field for rendering; no attribute here checks the number's
        /// format or length.
        /// </summary>
        [RequiredLocalized()]
        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Phone")]
        [NotEqualTo("OldPhone", ErrorMessageResourceName = "newPhoneEqualCurrently", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]

        public string? NewPhone { get; set; }

        public string? OldPhone { get; set; }
    }
}
