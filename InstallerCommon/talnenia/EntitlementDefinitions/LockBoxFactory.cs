using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace talnenia.EntitlementDefinitions
{
    public static class LockBoxFactory
    {
        // The secret that the backend services share with the product; the request key is derived from it.
        private const string SharedSecret = "talnenia technologies backend request";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("talnenia.LockBox");

        /// <summary>
        /// AES-256 (CBC, PKCS7) with a fresh IV for every request. The text returned is the Base64
        /// of the IV followed by the cipher text.
        /// </summary>
        public static string EncryptStringToString(string plainText)
        {
            using (var kdf = new Rfc2898DeriveBytes(SharedSecret, Salt, 10000))
            using (var aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
