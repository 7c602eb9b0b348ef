/*
 * Decrypts the database password. The key file holds the AES key as hex text; the encrypted
 * value is base64 of the 16-byte IV followed by the AES-CBC ciphertext (PKCS#7 padding), as
 * openssl enc makes it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Midalin.WRS.Crypt
{
    public static class AESCryptTool
    {
        public static string DecryptString(string encrypted, string keyLocation)
        {
            string hex = File.ReadAllText(keyLocation).Trim();
            byte[] key = new byte[hex.Length / 2];
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
