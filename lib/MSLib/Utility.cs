/*
 * Turns stored passwords into base64 AES ciphertext and back. The key and IV come from one 48-byte
 * PBKDF2 derivation, done once when the class is first used. EncryptString and DecryptString
 * therefore use the same pair in every run and reverse each other.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MSLib.Utility
{
    /// <summary>Reversible encryption of stored passwords (AES, base64 text).</summary>
    public class Encrypt
    {
        /// <summary>
        /// Bytes 0 to 31 become the 256-bit key and bytes 32 to 47 the IV; CreateAes splits them.
        /// </summary>
        private static readonly byte[] m_abytKey = new Rfc2898DeriveBytes("DllMstrSysMan.Password", Encoding.ASCII.GetBytes("MSLib.Utility"), 1000).GetBytes(48);

        private static SymmetricAlgorithm CreateAes()
        {
            Aes aes = Aes.Create();
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            Array.Copy(m_abytKey, 0, key, 0, 32);
            Array.Copy(m_abytKey, 32, iv, 0, 16);
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        public static string EncryptString(string strPlain)
        {
            using (SymmetricAlgorithm aes = CreateAes())
            {
                byte[] data = Encoding.UTF8.GetBytes(strPlain);
                // With the default CBC mode and PKCS7 padding, a 5-byte UTF-8 text pads to 16
                // bytes, which is 24 base64 characters.
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptString(string strCipher)
        {
            // A unit that never had a password (a user group, a device) decrypts to an empty one.
            if (string.IsNullOrEmpty(strCipher))
                return "";
            using (SymmetricAlgorithm aes = CreateAes())
            {
                // Text that is not valid base64 throws FormatException here, before any
                // decryption.
                byte[] data = Convert.FromBase64String(strCipher);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
