/*
 * Validates that an uploaded IFormFile's extension is in an allowed list, comparing without the
 * leading dot and ignoring case. Null values and anything that is not an IFormFile always pass.
 */
using ComponentsCommon.Resources;
using Microsoft.AspNetCore.Http;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace ComponentsCommon.Utility
{
    public class FormFileExtensionsAttribute : ValidationAttribute
    {
        public readonly string[] Extensions;
        public FormFileExtensionsAttribute(string[] extensions)
        {
            Extensions = extensions;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null)
            {
                // The error is tied to the member name when the context has one, so it is reported
                // against that field.
                var fieldNames = validationContext.MemberName != null ? new string[] { validationContext.MemberName } : null;
                if (value is IFormFile)
                {
                    var file = value as IFormFile;
                    // Example: "Report.PDF" yields "PDF", which matches "pdf". A name without an
                    // extension yields an empty string, which fails unless the list contains one.
                    string fileExtension = Path.GetExtension(file.FileName).TrimStart('.');
                    if (!Extensions.Contains(fileExtension, StringComparer.OrdinalIgnoreCase))
                    {
                        return new ValidationResult(string.Format(ValidationMessages.FileExtension, validationContext.DisplayName, string.Join(',', Extensions)), fieldNames);
                    }
                }                    
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Builds the same text a failed IsValid produces for the given display name, with the
        /// extensions joined by commas, e.g. "jpg,png".
        /// </summary>
        public string GetErrorMessage(string displayName)
        {
            return string.Format(ValidationMessages.FileExtension, displayName, string.Join(',', Extensions));
        }
    }
}
