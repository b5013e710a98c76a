using System;
using System.Security.Cryptography;
using System.Text;

namespace Pegasus.Client.Core.Domain.DataShuffle
{
    /// <summary>
    /// AES layer of .method files: base64 of the 16-byte IV followed by the AES-CBC cipher bytes,
    /// with the AES key the SHA-256 hash of the key string.
    /// </summary>
    public static class EncryptionDecryptionWithAes
    {
        private const int IvLength = 16;

        /// <summary>
        /// Decrypts such cipher text (UTF-8 text) with the same key. Text that is not such cipher text
        /// (e.g. a plain exported file) comes back unchanged.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return cipherText;
            }

            byte[] data;
            try
            {
                data = Convert.FromBase64String(cipherText.Trim());
            }
            catch (FormatException)
            {
                return cipherText;
            }

            if (data.Length < 2 * IvLength || data.Length % IvLength != 0)
            {
                return cipherText;
            }

            try
            {
                using (var aes = CreateAes(key))
                {
                    byte[] iv = new byte[IvLength];
                    Array.Copy(data, iv, IvLength);
                    byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, IvLength, data.Length - IvLength), iv);
                    return new UTF8Encoding(false, true).GetString(plain);
                }
            }
            catch (CryptographicException)
            {
                return cipherText;
            }
            catch (ArgumentException)
            {
                // Invalid UTF-8 after decryption: not our cipher text.
                return cipherText;
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
            return aes;
        }
    }
}
