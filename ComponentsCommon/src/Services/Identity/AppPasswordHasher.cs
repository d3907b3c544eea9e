using Microsoft.AspNetCore.Identity;
using System;
using System.Text;

namespace ComponentsCommon.Services.Identity.Services
{
    public class CustomPasswordHasher<TUser> : IPasswordHasher<TUser> where TUser : class
    {
        private readonly PasswordHasher<TUser> _hasher = new PasswordHasher<TUser>();

        /// <summary>
        /// Хэшируем пароль перед записью в базу
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string HashPassword(TUser user, string password)
        {
            return _hasher.HashPassword(user, password);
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
            // Хэш, сохранённый ранее без соли (SHA-1, 28 символов), принимается и заменяется солёным
            if (hashedPassword.Length == 28)
            {
                string encodedPassword = EncodePassword(providedPassword, string.Empty);
                return hashedPassword.Equals(encodedPassword) ? PasswordVerificationResult.SuccessRehashNeeded : PasswordVerificationResult.Failed;
            }
            return _hasher.VerifyHashedPassword(user, hashedPassword, providedPassword);
        }

        /// <summary>
        /// Хэш без соли, которым пароли сохранялись ранее
        /// </summary>
        /// <param name="pass"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        private string EncodePassword(string pass, string salt)
        {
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
