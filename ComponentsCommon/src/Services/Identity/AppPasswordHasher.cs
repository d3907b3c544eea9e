/*
 * Implements ASP.NET Core Identity's IPasswordHasher by storing a Base64 SHA-1 digest of the
 * password's UTF-16 bytes. HashPassword and VerifyHashedPassword both go through EncodePassword
 * with an empty salt, so verification recomputes the digest and compares strings. The user
 * argument is never used.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Text;

namespace ComponentsCommon.Services.Identity.Services
{
    public class CustomPasswordHasher<TUser> : IPasswordHasher<TUser> where TUser : class
    {
        /// <summary>
        /// Хэшируем пароль перед записью в базу
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string HashPassword(TUser user, string password)
        {
            return EncodePassword(password, string.Empty);
        }

        /// <summary>
        /// Валидация пароля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="hashedPassword"></param>
        /// <param name="providedPassword"></param>
        /// <returns></returns>
        public PasswordVerificationResult VerifyHashedPassword(TUser user, string hashedPassword, string providedPassword)
        {
            // The same password always yields the same stored string, so an ordinal string
            // equality check is the whole test. SuccessRehashNeeded is never returned, and a null
            // hashedPassword throws here instead of returning Failed.
            string encodedPassword = EncodePassword(providedPassword, string.Empty);
            return hashedPassword.Equals(encodedPassword) ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }

        /// <summary>
        /// Метод для преобразования в хэш
        /// </summary>
        /// <param name="pass"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        private string EncodePassword(string pass, string salt)
        {
            // Salt bytes come first, then the password bytes, both encoded as UTF-16LE; with the
            // empty salt the buffer holds only the password. Example: "ab" becomes 4 bytes, and
            // the 20-byte SHA-1 digest encodes to 28 Base64 characters. A null password makes
            // GetBytes throw.
            byte[] bytes = Encoding.Unicode.GetBytes(pass);
            byte[] saltBytes = Encoding.Unicode.GetBytes(salt);
            byte[] inArray = new byte[saltBytes.Length + bytes.Length];
            Buffer.BlockCopy(saltBytes, 0, inArray, 0, saltBytes.Length);
            Buffer.BlockCopy(bytes, 0, inArray, saltBytes.Length, bytes.Length);
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                var hash = sha.ComputeHash(inArray);
                return Convert.ToBase64String(hash);
            }
        }

    }

}
