// Stand-in for the Portal product's encryption helper (Brarozo.Portal.IPD.Core.Encryption): AES with a key derived from a key string.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brarozo.Portal.IPD.Core.Encryption
{
    /// <summary>Encrypts and decrypts text with AES-256-CBC; the key comes from the key string through PBKDF2.</summary>
    public static class Crypto
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Brarozo.Portal.IPD");

        /// <summary>The key for XML log messages: the BRAROZO_PORTAL_XMLKEY setting, null when unset.</summary>
        public static string XmlKey => Environment.GetEnvironmentVariable("BRAROZO_PORTAL_XMLKEY");

        /// <summary>Encrypts <paramref name="plainText"/>; the result is the random IV followed by the cipher text.</summary>
        public static byte[] Encrypt(string plainText, string key)
        {
            if (plainText == null) throw new ArgumentNullException(nameof(plainText));
            using (Aes aes = CreateAes(key))
            using (MemoryStream output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(plain, 0, plain.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>Decrypts what <see cref="Encrypt"/> produced with the same key.</summary>
        public static string Decrypt(byte[] cipher, string key)
        {
            if (cipher == null) throw new ArgumentNullException(nameof(cipher));
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                if (cipher.Length < iv.Length) throw new CryptographicException("The cipher text is too short.");
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length));
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Salt, 10000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
