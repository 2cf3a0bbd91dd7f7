using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.Storage;

namespace Universal.Utilities
{
    /// <summary>
    /// Encrypts the member's saved credentials on the device (AES; a fresh IV leads each value) with a key of the install's
    /// own, made at first use and kept in the phone's secure storage.
    /// </summary>
    public static class Encryption
    {
        private const string KeyName = "DeviceLoyaltyMemberKey";

        /// <summary>
        /// Lazy makes the key read or created once per process, blocking on the secure-storage
        /// calls. The first run stores a new 32-byte key, giving AES-256.
        /// </summary>
        private static readonly Lazy<byte[]> Key = new(() =>
        {
            var saved = SecureStorage.Default.GetAsync(KeyName).GetAwaiter().GetResult();
            if (saved != null)
            {
                // Values written under an earlier key cannot be read once this stored key is
                // removed or replaced.
                return Convert.FromBase64String(saved);
            }

            var key = RandomNumberGenerator.GetBytes(32);
            SecureStorage.Default.SetAsync(KeyName, Convert.ToBase64String(key)).GetAwaiter().GetResult();
            return key;
        });

        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                // Null and empty both map to "", and Decrypt maps "" back to "".
                return "";
            }

            using var aes = Aes.Create();
            aes.Key = Key.Value;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            // Stored form: the 16-byte IV followed by the ciphertext, as one base64 string.
            return Convert.ToBase64String([.. aes.IV, .. cipher]);
        }

        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            }

            var data = Convert.FromBase64String(cipherText);
            using var aes = Aes.Create();
            aes.Key = Key.Value;
            // Expects exactly that layout. Data written under another key usually fails the
            // padding check and throws.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
