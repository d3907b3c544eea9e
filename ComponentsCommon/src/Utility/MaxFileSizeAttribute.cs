/*
 * Validates that a file, given as an IFormFile or a byte array, is neither empty nor larger than
 * MaxFileSize bytes. Messages come from localized format strings filled with the field's display
 * name and a human-readable size. When ExcludeFieldName is set, the name is left blank, and any
 * adjacent pair of double quotes this leaves is removed by GetResult and GetErrorMessage. Null and
 * other value types pass.
 */
using ComponentsCommon.Resources;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace ComponentsCommon.Utility
{
    /// <summary>
    ///  Атрибут для ограничения макс. размера прикрепленного файла
    /// </summary>
    public class MaxFileSizeAttribute : ValidationAttribute
    {
        /// <summary>
        /// Limit in bytes. A file of exactly this size passes, because only greater lengths fail.
        /// </summary>
        public int MaxFileSize { get; set; }

        public bool ExcludeFieldName { get; set; }

        public MaxFileSizeAttribute(int maxFileSize, bool excludeFieldName = false)
        {
            MaxFileSize = maxFileSize;
            ExcludeFieldName = excludeFieldName;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var result = ValidationResult.Success;

            if (value != null)
            {
                // Display name used in messages, blank when ExcludeFieldName is set.
                var fieldName = ExcludeFieldName ? string.Empty : validationContext.DisplayName;
                var fieldNames = validationContext.MemberName != null ? new string[] { validationContext.MemberName } : null;

                if (value is IFormFile)
                {
                    var file = value as IFormFile;
                    // The over-size check runs before the empty check. With a negative limit every
                    // file, even an empty one, is reported as too large.
                    if (file.Length > MaxFileSize)
                    {
                        return GetResult(string.Format(ValidationMessages.FileMaxSize, fieldName, Helpers.ConvertBytesSize(MaxFileSize)), fieldNames);
                    }
                    else if (file.Length == 0)
                    {
                        return GetResult(string.Format(ValidationMessages.FileEmptySize, fieldName, file.FileName), fieldNames);
                    }
                }

                if (value is byte[])
                {
                    var file = value as byte[];
                    if (file.Length > MaxFileSize)
                    {
                        return GetResult(string.Format(ValidationMessages.FileMaxSize, fieldName, Helpers.ConvertBytesSize(MaxFileSize)), fieldNames);
                    }
                    else if (file.Length == 0)
                    {
                        // A byte array has no file name, so an empty string fills that slot in the
                        // message.
                        return GetResult(string.Format(ValidationMessages.FileEmptySize, fieldName, ""), fieldNames);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Produces the over-size text for a display name without validating any value, applying
        /// the same quote cleanup as GetResult.
        /// </summary>
        public string GetErrorMessage(string displayName)
        {
            if (ExcludeFieldName)
            {
                return string.Format(ValidationMessages.FileMaxSize, string.Empty, Helpers.ConvertBytesSize(MaxFileSize)).Replace("\"\"", "");
            }
            else
                return string.Format(ValidationMessages.FileMaxSize, displayName, Helpers.ConvertBytesSize(MaxFileSize));
        }

        /// <summary>
        /// Every failure passes through here, so the quote cleanup is applied the same way to both
        /// the size and the empty-file messages.
        /// </summary>
        private ValidationResult GetResult(string message, string[] memberNames)
        {
            if (ExcludeFieldName)
            {
                message = message.Replace("\"\"", "");
            }
            return new ValidationResult(message, memberNames); 
        }
    }
}
