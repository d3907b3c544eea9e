using ComponentsCommon.Validation.FileTypes;

using Microsoft.AspNetCore.Http;

namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// An attribute type for the model property (<see cref="IFormFile"/> or <see cref="byte[]"/>) to check if the uploaded file has one of the allowed file formats.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class FileTypeAttribute : ValidationAttribute
{
    readonly FileTypeKind[] _types;
    readonly string _allowedExtensions;
    readonly bool _excludeFieldName;

    /// <summary>
    /// Validated property must have the permission of <paramref name="types"/>. Show display name.
    /// </summary>
    /// <param name="types">Allowed file types.</param>
    public FileTypeAttribute(params FileTypeKind[] types)
    {
        _types = types;
        // Computed once per attribute instance, since the allowed types are fixed.
        _allowedExtensions = FileTypeDetector.GetAllowedFileExtensions(types);
    }

    /// <summary>
    /// Validated property must have the permission of <paramref name="types"/>.
    /// </summary>
    /// <param name="excludeFieldName">Exclude the field name from error message validation.</param>
    /// <param name="types">Allowed file types.</param>
    public FileTypeAttribute(bool excludeFieldName, params FileTypeKind[] types) : this(types)
    {
        _excludeFieldName = excludeFieldName;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext context)
    {
        // Null passes; pair with a required attribute to demand a file.
        if (value is null)
        {
            return ValidationResult.Success;
        }

        // memberNames stays null when validation has no member, so the error is not tied to a
        // field.
        string[]? memberNames = context.MemberName is not null ? [context.MemberName] : null;

        if (value is IFormFile singleFile)
        {
            return ValidateFile(singleFile, memberNames, context.DisplayName);
        }

        if (value is byte[] singleBytes)
        {
            return ValidateBytes(singleBytes, memberNames, context.DisplayName);
        }

        // Collections stop at the first failing file, so only one error is reported; an empty
        // collection passes.
        if (value is IEnumerable<IFormFile> formFiles)
        {
            foreach (IFormFile file in formFiles)
            {
                ValidationResult? result = ValidateFile(file, memberNames, context.DisplayName);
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
                ValidationResult? result = ValidateBytes(bytes, memberNames, context.DisplayName);
                if (result != ValidationResult.Success)
                {
                    return result;
                }
            }
            return ValidationResult.Success;
        }

        // Unsupported value types fail with a type error rather than passing silently.
        return new ValidationResult(string.Format(Resources.ValidationMessages.FieldIncorrType, context.DisplayName));
    }

    private ValidationResult? ValidateFile(IFormFile file, string[]? memberNames, string displayName)
    {
        if (!FileTypeDetector.IsFileType(file, _types))
        {
            return new ValidationResult(GetErrorMessage(displayName), memberNames);
        }
        return ValidationResult.Success;
    }

    private ValidationResult? ValidateBytes(byte[] bytes, string[]? memberNames, string displayName)
    {
        if (!FileTypeDetector.IsFileType(bytes, _types))
        {
            return new ValidationResult(GetErrorMessage(displayName), memberNames);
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
        // The quoted name carries its own leading space, so excluding it leaves no double space in
        // the formatted message.
        displayName = _excludeFieldName ? string.Empty : $" \"{displayName}\"";

        return string.Format(Resources.ValidationMessages.FileTypeAttribute, displayName, _allowedExtensions);
    }

    /// <summary>
    /// A get allowed file extensions for client side display.
    /// </summary>
    public string GetExtensions() => _allowedExtensions;
}
