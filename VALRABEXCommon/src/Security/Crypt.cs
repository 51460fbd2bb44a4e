using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VALRABEX.Common.Security
{
    /// <summary>
    /// Encrypts stored secrets (passwords) with AES under a key derived from the user and the
    /// machine, so a settings file copied elsewhere does not reveal them.
    /// </summary>
    public class Crypt
    {
        static byte[] Key()
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName + "/VALRABEX"));
        }

        /// <summary>
        /// Base64 of a random IV followed by the cipher text.
        /// </summary>
        public static string Encrypt(string plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] b = Encoding.UTF8.GetBytes(plain);
                        cs.Write(b, 0, b.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key();
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform t = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
