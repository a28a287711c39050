// Keeps settings strings marked [EncodedString] unreadable in Settings.ini: AES with a fixed game key, Base64 text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    public static class EncryptionHelper
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Onbu/Settings.ini/EncodedString"));

        // Base64 of a random IV followed by the cipher text
        public static string Encrypt(string text)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using Aes aes = Aes.Create();
            aes.Key = Key;
            int ivLength = aes.BlockSize / 8;
            byte[] iv = data.AsSpan(0, ivLength).ToArray();
            byte[] plain = aes.DecryptCbc(data.AsSpan(ivLength), iv);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
