/*
 * Validates a user's personal-data form, with error messages taken from the localized message
 * resources.
 */
using ComponentsCommon.Validation.Attributes;
using CrsWeb.Resources.Models;
using System.ComponentModel.DataAnnotations;

namespace CrsWeb.Models.Manage
{
    /// <summary>
    /// Name must be 2 to 100 characters. Job is optional and at most 100.
    /// </summary>
    public class PersonalDataModel
    {
        /// <summary>
        /// StringLength lets null through, so this attribute is what rejects a missing or empty
        /// Name.
        /// </summary>
        [RequiredLocalized()]
        [StringLength(100, MinimumLength = 2, ErrorMessageResourceName = "FieldRangeLength", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        [Display(Name = "Name")]
        public string? Name { get; set; }

        /// <summary>
        /// With no minimum set, an empty string passes as well as null, and the error uses the
        /// max-length message key instead of the range one.
        /// </summary>
        [Display(Name = "Job")]
        [StringLength(100, ErrorMessageResourceName = "FieldMaxLength", ErrorMessageResourceType = typeof(Resources.Models.MessagesResource))]
        public string? Job { get; set; }
    }
}
