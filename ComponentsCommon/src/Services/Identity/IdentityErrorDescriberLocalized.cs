/*
 * Supplies ASP.NET Core Identity with error objects whose descriptions come from the
 * Resources.ValidationMessages strings instead of the library's built-in text. Identity calls
 * these describer methods when a user or password check fails. Each override builds a fresh
 * IdentityError. Any describer method not overridden here keeps the base class's default message.
 */
using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity
{
    public class IdentityErrorDescriberLocalized : IdentityErrorDescriber
    {
        /// <summary>
        /// Code is set with nameof, so it stays the method name whatever language the description
        /// is in.
        /// </summary>
        public override IdentityError DefaultError() { return new IdentityError { Code = nameof(DefaultError), Description = Resources.ValidationMessages.DefaultError }; }
        public override IdentityError PasswordMismatch() { return  new IdentityError { Code = nameof(PasswordMismatch), Description = Resources.ValidationMessages.PasswordMismatch }; }
        public override IdentityError LoginAlreadyAssociated() { return  new IdentityError { Code = nameof(LoginAlreadyAssociated), Description = Resources.ValidationMessages.LoginAlreadyAssociated }; }
        /// <summary>
        /// The resource string is used as a format pattern, so the user name fills its placeholder.
        /// </summary>
        public override IdentityError DuplicateUserName(string userName) { return new IdentityError { Code = nameof(DuplicateUserName), Description = string.Format(Resources.ValidationMessages.DuplicateUserName, userName) }; }
        /// <summary>
        /// The required minimum length is formatted into the message, so a minimum of 8 appears as
        /// 8.
        /// </summary>
        public override IdentityError PasswordTooShort(int length) { return new IdentityError { Code = nameof(PasswordTooShort), Description = string.Format(Resources.ValidationMessages.PasswordTooShort, length) }; }
        public override IdentityError PasswordRequiresNonAlphanumeric() { return new IdentityError { Code = nameof(PasswordRequiresNonAlphanumeric), Description = Resources.ValidationMessages.PasswordRequireNonLetterOrDigit }; }
        public override IdentityError PasswordRequiresDigit() { return new IdentityError { Code = nameof(PasswordRequiresDigit), Description = Resources.ValidationMessages.PasswordRequireDigit }; }
        public override IdentityError PasswordRequiresLower() { return new IdentityError { Code = nameof(PasswordRequiresLower), Description = Resources.ValidationMessages.PasswordRequireLower }; }
        public override IdentityError PasswordRequiresUpper() { return new IdentityError { Code = nameof(PasswordRequiresUpper), Description = Resources.ValidationMessages.PasswordRequireUpper }; }
    }
}
