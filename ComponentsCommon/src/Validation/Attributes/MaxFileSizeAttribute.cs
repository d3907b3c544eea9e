using Microsoft.AspNetCore.Http;

namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// An attribute type for the model property (<see cref="IFormFile"/> or <see cref="byte[]"/>) to check the uploaded file size.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class MaxFileSizeAttribute : ValidationAttribute
{
    /// <summary>
    /// Maximum file size allowed in bytes for the uploaded file.
    /// </summary>
    public int MaxFileSize { get; set; }

    /// <summary>
    /// Exclude the field name from error message validation.
    /// </summary>
    public bool ExcludeFieldName { get; set; }

    /// <summary>
    /// Set the maximum file size of bytes uploaded to your server.
    /// </summary>
    /// <param name="maxFileSize">The allowed maximum size in bytes.</param>
    /// <param name="excludeFieldName">Exclude the field name from error message validation.</param>
    public MaxFileSizeAttribute(int maxFileSize, bool excludeFieldName = false)
    {
        MaxFileSize = maxFileSize;
        ExcludeFieldName = excludeFieldName;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value is null)
        {
            return ValidationResult.Success;
        }

        // With the name excluded the message contains an empty quoted pair, which GetResult then
        // strips.
        string displayName = ExcludeFieldName ? string.Empty : validationContext.DisplayName;
        string[]? memberNames = validationContext.MemberName is not null ? [validationContext.MemberName] : null;

        if (value is IFormFile singleFile)
        {
            return ValidateFile(singleFile, memberNames, displayName);
        }

        if (value is byte[] singleBytes)
        {
            return ValidateBytes(singleBytes, memberNames, displayName);
        }

        if (value is IEnumerable<IFormFile> formFiles)
        {
            foreach (IFormFile file in formFiles)
            {
                ValidationResult? result = ValidateFile(file, memberNames, displayName);
                if (result != ValidationResult.Success)
                {
                    return result;
                }
            }
            return ValidationResult.Success;
        }

        if (value is IEnumerable<byte[]> bytesArrays)
        {
            foreach (byte[] bytes in bytesArrays)
            {
                ValidationResult? result = ValidateBytes(bytes, memberNames, displayName);
                if (result != ValidationResult.Success)
                {
                    return result;
                }
            }
            return ValidationResult.Success;
        }

        return new ValidationResult(string.Format(Resources.ValidationMessages.FieldIncorrType, validationContext.DisplayName));
    }

    private ValidationResult? ValidateFile(IFormFile file, string[]? memberNames, string displayName)
    {
        // Size is checked before emptiness; MaxFileSize is an int, so limits stop near 2 GB.
        if (file.Length > MaxFileSize)
        {
            return GetResult(string.Format(Resources.ValidationMessages.FileMaxSize, displayName, Utility.Helpers.ConvertBytesSize(MaxFileSize)), memberNames);
        }

        if (file.Length == 0)
        {
            return GetResult(string.Format(Resources.ValidationMessages.FileEmptySize, displayName, file.FileName), memberNames);
        }

        return ValidationResult.Success;
    }

    private ValidationResult? ValidateBytes(byte[] bytes, string[]? memberNames, string displayName)
    {
        if (bytes.Length > MaxFileSize)
        {
            return GetResult(string.Format(Resources.ValidationMessages.FileMaxSize, displayName, Utility.Helpers.ConvertBytesSize(MaxFileSize)), memberNames);
        }

        if (bytes.Length == 0)
        {
            // Byte arrays have no file name, so the name placeholder is empty.
            return GetResult(string.Format(Resources.ValidationMessages.FileEmptySize, displayName, ""), memberNames);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// A composed error message for client side display.
    /// </summary>
    /// <param name="displayName">The field name.</param>
    /// <returns>The display message.</returns>
    public string GetErrorMessage(string displayName)
    {
        if (ExcludeFieldName)
        {
            // Removes the empty quote pair the resource text leaves when no name is supplied.
            return string.Format(Resources.ValidationMessages.FileMaxSize, string.Empty, Utility.Helpers.ConvertBytesSize(MaxFileSize)).Replace("\"\"", "");
        }

        return string.Format(Resources.ValidationMessages.FileMaxSize, displayName, Utility.Helpers.ConvertBytesSize(MaxFileSize));
    }

    private ValidationResult? GetResult(string message, string[]? memberNames)
    {
        if (ExcludeFieldName)
        {
            message = message.Replace("\"\"", "");
        }

        return new ValidationResult(message, memberNames);
    }
}
