/*
 * Form model for changing an account email. The new address must be present and well-formed, and
 * NotEqualTo rejects it when it equals OldEmail.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;
using FoolProof.Core;

namespace CrsWeb.Models.Manage
{
    public class ChangeEmailModel
    {
        [RequiredLocalized()]
        [EmailAddress(ErrorMessageResourceType = typeof(Resources.Models.MessagesResource), ErrorMessageResourceName = "FieldMustBeEmail")]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Email")]
        [NotEqualTo("OldEmail", ErrorMessageResourceName = "newEmailEqualCurrently", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        public string? NewEmail { get; set; }

        /// <summary>
        /// Carries no validation of its own and exists for the NotEqualTo comparison on NewEmail.
        /// </summary>
        public string? OldEmail { get; set; }
    }
}
