/*
 * Replaces Identity's built-in error texts with strings from the ValidationMessages resource and
 * keeps the standard error codes. Code that checks IdentityError.Code therefore behaves as before.
 * Any error not overridden here still gets its text from the base IdentityErrorDescriber.
 */
using ComponentsCommon.Resources;
using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity;
/// <summary>
/// Локализация ошибок Identity
/// </summary>
public class CustomIdentityErrorDescriber : IdentityErrorDescriber
{
    public override IdentityError DefaultError() 
        => new() { Code = "DefaultError", Description = ValidationMessages.DefaultError }; 
    
    public override IdentityError PasswordMismatch() 
        => new () { Code = "PasswordMismatch", Description = ValidationMessages.PasswordMismatch }; 

    public override IdentityError LoginAlreadyAssociated() 
        => new() { Code = "LoginAlreadyAssociated", Description = ValidationMessages.LoginAlreadyAssociated }; 
    
    /// <summary>
    /// The user name goes into the resource text through string.Format. The text needs a {0}
    /// placeholder to show it, and an unmatched brace in the text would throw FormatException.
    /// </summary>
    public override IdentityError DuplicateUserName(string userName) 
        => new() { Code = "DuplicateUserName", Description = string.Format(ValidationMessages.DuplicateUserName, userName) }; 

    /// <summary>
    /// The minimum length is formatted into the resource text in the same way, through its {0}
    /// placeholder.
    /// </summary>
    public override IdentityError PasswordTooShort(int length) 
        => new() { Code = "PasswordTooShort", Description = string.Format(ValidationMessages.PasswordTooShort, length) }; 
    
    /// <summary>
    /// The resource key names differ from the method names here and below, for example
    /// PasswordRequireNonLetterOrDigit. Renaming a resource needs the matching change here.
    /// </summary>
    public override IdentityError PasswordRequiresNonAlphanumeric() 
        => new() { Code = "PasswordRequiresNonAlphanumeric", Description = ValidationMessages.PasswordRequireNonLetterOrDigit }; 
    
    public override IdentityError PasswordRequiresDigit() 
        => new() { Code = "PasswordRequiresDigit", Description = ValidationMessages.PasswordRequireDigit }; 
    
    public override IdentityError PasswordRequiresLower() 
        => new () { Code = "PasswordRequiresLower", Description = ValidationMessages.PasswordRequireLower };

    public override IdentityError PasswordRequiresUpper() 
        => new () { Code = "PasswordRequiresUpper", Description = ValidationMessages.PasswordRequireUpper };
}
