using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrireTia.CHDU
{
    /// <summary>
    /// AES encryption keyed by a password. The result is Base64 of a random salt followed by the
    /// cipher text; the key and IV come from the password and the salt.
    /// </summary>
    public static class BFunctions
    {
        private const int SaltSize = 16;

        public static string Encrypt(string text, string password)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(salt, 0, salt.Length);
                using (Aes aes = CreateAes(password, salt))
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// A wrong password or damaged text throws a CryptographicException or gives other text.
        /// </summary>
        public static string Decrypt(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (Aes aes = CreateAes(password, salt))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, SaltSize, data.Length - SaltSize);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 1000))
            {
                Aes aes = Aes.Create();
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                return aes;
            }
        }
    }
}
