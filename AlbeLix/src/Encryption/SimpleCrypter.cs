/*
 * Encrypts a text for the API call: AES (CBC, PKCS7) under a key and an initialisation vector
 * that are given as text; the result is Base64. SimpleBcryptHash gives the bcrypt hash of a
 * value for a fixed salt and cost, so the same value always gives the same hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlbeLix.Encryption
{
    public class SimpleCrypter
    {
        private const string BcryptSaltAlphabet = "./ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// The AES key is the SHA-256 of the key text, the IV the MD5 of the IV text.
        /// </summary>
        public static string EncryptIt(string text, string key, string iv)
        {
            using (var aes = Aes.Create())
            using (var sha256 = SHA256.Create())
            using (var md5 = MD5.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(iv));
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }

        /// <summary>
        /// The salt text becomes the 22 characters of a bcrypt salt: characters outside bcrypt's
        /// alphabet turn into '.', and it is cut or filled with '.' to that length.
        /// </summary>
        public static string SimpleBcryptHash(string value, int cost, string salt)
        {
            var saltText = new StringBuilder();
            foreach (char c in salt)
            {
                saltText.Append(BcryptSaltAlphabet.IndexOf(c) >= 0 ? c : '.');
            }
            string bcryptSalt = string.Format("$2a${0:D2}${1}", cost, saltText.ToString().PadRight(22, '.').Substring(0, 22));
            return BCrypt.Net.BCrypt.HashPassword(value, bcryptSalt);
        }
    }
}
