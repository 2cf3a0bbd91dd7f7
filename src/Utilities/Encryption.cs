using System.Security.Cryptography;
using System.Text;

namespace Universal.Utilities
{
    /// <summary>
    /// Encrypts the member's saved credentials on the device (AES; a fresh IV leads each value).
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Universal.DeviceLoyaltyMember"));

        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }

            using var aes = Aes.Create();
            aes.Key = Key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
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
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
