using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace everyWhereDatabase
{
    /// <summary>
    /// Encryption of the stored passwords (TVTEncrypt/TVTDecrypt: the same text always gives the
    /// same result, which the callers compare), and of the licence keys (Encrypt/Decrypt), whose
    /// secret is the licence issuer's: it is not part of this code, so both always refuse.
    /// </summary>
    public static class CryptorEngine
    {
        private const string passwordPassPhrase = "QuaviZo stored passwords";

        public static string TVTEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return "";
            using (Aes aes = passwordAes())
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                byte[] b = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(t.TransformFinalBlock(b, 0, b.Length));
            }
        }

        /// <summary>The password back; "" when the text is empty or not a password of TVTEncrypt.</summary>
        public static string TVTDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return "";
            try
            {
                using (Aes aes = passwordAes())
                using (ICryptoTransform t = aes.CreateDecryptor())
                {
                    byte[] b = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(t.TransformFinalBlock(b, 0, b.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Licence keys are encrypted with the issuer's secret, which is not here: always refuses.</summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            throw new InvalidOperationException("licence keys are made by their issuer only");
        }

        /// <summary>Licence keys are read with the issuer's secret, which is not here: always refuses.</summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            throw new InvalidOperationException("licence keys are read with their issuer's secret only");
        }

        private static Aes passwordAes()
        {
            Aes aes = Aes.Create();
            byte[] k = SHA256.HashData(Encoding.UTF8.GetBytes(passwordPassPhrase));
            aes.Key = k;
            aes.IV = MD5.HashData(k);
            return aes;
        }
    }
}
