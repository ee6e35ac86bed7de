using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Up2Date
{
    public static class Utils
    {
        /// <summary>
        /// True for a right-to-left language code such as "he" or "ar-SA"; false for others,
        /// for an unknown code and for none.
        /// </summary>
        public static bool isRightToLeftLangaude(string language)
        {
            if (string.IsNullOrEmpty(language))
                return false;
            try
            {
                return CultureInfo.GetCultureInfo(language.Trim()).TextInfo.IsRightToLeft;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// AES in CBC mode; the key is the SHA-256 hash of the key string when useHashing is set,
        /// else its UTF-8 bytes. Gives Base64 text of a random IV followed by the cipher text.
        /// </summary>
        public static string Encrypt(string text, string key, bool useHashing)
        {
            using (Aes aes = CreateAes(key, useHashing))
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    crypto.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reverses Encrypt; a wrong key throws a CryptographicException.
        /// </summary>
        public static string Decrypt(string text, string key, bool useHashing)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(key, useHashing))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// Encrypts under the current user's own key (DPAPI); gives Base64 text.
        /// </summary>
        public static string Protect(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses Protect. Text saved before under the former built-in key still reads.
        /// </summary>
        public static string Unprotect(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                return Decrypt(text, "YOUR_ENCRYPTION_KEY", true);
            }
        }

        private static Aes CreateAes(string key, bool useHashing)
        {
            Aes aes = Aes.Create();
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            if (useHashing)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    keyBytes = sha.ComputeHash(keyBytes);
                }
            }
            aes.Key = keyBytes;
            return aes;
        }
    }
}
