/*
 * Checks a candidate password against the password rules in the user manager's options. It
 * collects every broken rule into one result instead of stopping at the first. ValidateAsync reads
 * each option and tests the password with the character helpers below. For each failure it asks
 * the localized describer for the matching error. The work is synchronous and the result is
 * wrapped in an already completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity.Services
{
    public class CustomPasswordValidator<TUser> : IPasswordValidator<TUser> where TUser : class
    {
        public CustomPasswordValidator()
        {
            // The describer is set here and its setter is private, so every error this validator
            // produces comes from the localized describer.
            Describer = new IdentityErrorDescriberLocalized();
        }

        /// <summary>
        /// Gets the <see cref="IdentityErrorDescriberLocalized"/> used to provider error messages.
        /// </summary>
        /// <value>The <see cref="IdentityErrorDescriberLocalized"/> used to provider error messages.</value>
        public IdentityErrorDescriberLocalized Describer { get; private set; }

        /// <summary>
        /// Validates a password as an asynchronous operation.
        /// </summary>
        /// <param name="manager">The <see cref="UserManager{TUser}"/> to retrieve the <see name="TUser"/> properties from.</param>
        /// <param name="user">The user the password was for.</param>
        /// <param name="password">The password supplied for validation</param>
        public virtual Task<IdentityResult> ValidateAsync(UserManager<TUser> manager, TUser user,
            string password)
        {
            // Password is checked before manager, so a call with both null reports the password
            // argument.
            if (password == null)
            {
                throw new System.ArgumentNullException(nameof(password));
            }

            if (manager == null)
            {
                throw new System.ArgumentNullException(nameof(manager));
            }

            var errors = new List<IdentityError>();
            var options = manager.Options.Password;
            // A whitespace-only password is reported as too short whatever its length; for
            // example, eight spaces fail with RequiredLength 6.
            if (string.IsNullOrWhiteSpace(password) || password.Length < options.RequiredLength)
            {
                errors.Add(Describer.PasswordTooShort(options.RequiredLength));
            }

            // IsLetterOrDigit counts only cased letters and the ASCII digits '0' to '9'. A
            // password such as "Abc123" adds this error, while one containing '_' or a letter
            // without case passes. An empty password, for which All is true, has already failed
            // the length check.
            if (options.RequireNonAlphanumeric && password.All(IsLetterOrDigit))
            {
                errors.Add(Describer.PasswordRequiresNonAlphanumeric());
            }

            if (options.RequireDigit && !password.Any(IsDigit))
            {
                errors.Add(Describer.PasswordRequiresDigit());
            }

            if (options.RequireLowercase && !password.Any(IsLower))
            {
                errors.Add(Describer.PasswordRequiresLower());
            }

            if (options.RequireUppercase && !password.Any(IsUpper))
            {
                errors.Add(Describer.PasswordRequiresUpper());
            }

            // Distinct compares chars exactly, so case counts: "aAbb" has 3 unique characters and
            // fails when RequiredUniqueChars is 4. A value of 0 or less skips the check.
            if (options.RequiredUniqueChars >= 1 && password.Distinct().Count() < options.RequiredUniqueChars)
            {
                errors.Add(Describer.PasswordRequiresUniqueChars(options.RequiredUniqueChars));
            }

            // The result is Success only when no rule added an error; otherwise all collected
            // errors are returned together.
            return Task.FromResult(errors.Count == 0
                ? IdentityResult.Success
                : IdentityResult.Failed(errors.ToArray()));
        }

        /// <summary>
        /// Returns a flag indicating whether the supplied character is a digit.
        /// </summary>
        /// <param name="c">The character to check if it is a digit.</param>
        /// <returns>True if the character is a digit, otherwise false.</returns>
        public bool IsDigit(char c) => c >= '0' && c <= '9';

        /// <summary>
        /// Returns a flag indicating whether the supplied character is a lower case letter.
        /// </summary>
        /// <param name="c">The character to check if it is a lower case letter.</param>
        /// <returns>True if the character is a lower case letter, otherwise false.</returns>
        public bool IsLower(char c) => char.IsLower(c);

        /// <summary>
        /// Returns a flag indicating whether the supplied character is an upper case letter.
        /// </summary>
        /// <param name="c">The character to check if it is an upper case letter.</param>
        /// <returns>True if the character is an upper case letter, otherwise false.</returns>
        public bool IsUpper(char c) => char.IsUpper(c);


        /// <summary>
        /// Returns a flag indicating whether the supplied character is a letter or digit.
        /// </summary>
        /// <param name="c">The character to check if it is a letter or digit.</param>
        /// <returns>True if the character is a letter or digit, otherwise false.</returns>
        public bool IsLetterOrDigit(char c) => IsUpper(c)
                                               || IsLower(c)
                                               || IsDigit(c);
    }
}
