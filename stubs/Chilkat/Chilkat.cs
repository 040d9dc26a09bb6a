// Stand-in for Chilkat (ChilkatDotNet): RSA and AES string encryption on .NET's cryptography, bcrypt hashes
// on BCrypt.Net-Next. Strings are read and written in Charset, cipher text in EncodingMode (hex or base64).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    internal static class Encoded
    {
        public static string Encode(byte[] data, string mode)
        {
            return string.Equals(mode, "hex", StringComparison.OrdinalIgnoreCase) ? Convert.ToHexString(data) : Convert.ToBase64String(data);
        }

        public static byte[] Decode(string s, string mode)
        {
            return string.Equals(mode, "hex", StringComparison.OrdinalIgnoreCase) ? Convert.FromHexString(s) : Convert.FromBase64String(s);
        }

        public static Encoding Charset(string name) { return Encoding.GetEncoding(string.IsNullOrEmpty(name) ? "utf-8" : name); }
    }

    public class Rsa
    {
        private readonly RSA rsa = RSA.Create();

        public string Charset { get; set; } = "utf-8";
        public string EncodingMode { get; set; } = "base64";

        /// <summary>Takes an XML key (RSAKeyValue, or RSAPublicKey holding Modulus and Exponent).</summary>
        public bool ImportPublicKey(string xmlKey) { return Import(xmlKey.Replace("RSAPublicKey>", "RSAKeyValue>")); }

        public bool ImportPrivateKey(string xmlKey) { return Import(xmlKey); }

        private bool Import(string xml)
        {
            try { rsa.FromXmlString(xml); return true; }
            catch (CryptographicException) { return false; }
        }

        private static RSAEncryptionPadding Padding(bool oaep) { return oaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1; }

        /// <summary>
        /// In Chilkat, the bool of EncryptStringENC and DecryptStringENC says whether to use the
        /// private key, and the OaepPadding property chooses OAEP. In this stub, the bool chooses
        /// the padding instead: true gives OAEP with SHA-1 and false gives PKCS#1 v1.5. Encryption
        /// here always uses the public key, and decryption always uses the private key.
        /// </summary>
        public string EncryptStringENC(string text, bool oaep)
        {
            return Encoded.Encode(rsa.Encrypt(Encoded.Charset(Charset).GetBytes(text), Padding(oaep)), EncodingMode);
        }

        public string DecryptStringENC(string encoded, bool oaep)
        {
            return Encoded.Charset(Charset).GetString(rsa.Decrypt(Encoded.Decode(encoded, EncodingMode), Padding(oaep)));
        }
    }

    public class Crypt2
    {
        private byte[] key;
        private byte[] iv;

        public string CryptAlgorithm { get; set; } = "aes";
        public string CipherMode { get; set; } = "cbc";
        public int KeyLength { get; set; } = 256;
        /// <summary>0: PKCS#7 padding; other values: none.</summary>
        public int PaddingScheme { get; set; }
        public string EncodingMode { get; set; } = "base64";
        public string Charset { get; set; } = "utf-8";
        public int BCryptWorkFactor { get; set; } = 10;

        public void SetEncodedKey(string keyStr, string encoding) { key = Encoded.Decode(keyStr, encoding); }
        public void SetEncodedIV(string ivStr, string encoding) { iv = Encoded.Decode(ivStr, encoding); }

        private Aes Cipher()
        {
            if (!string.Equals(CryptAlgorithm, "aes", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("CryptAlgorithm " + CryptAlgorithm);
            Aes aes = Aes.Create();
            aes.KeySize = KeyLength;
            byte[] k = new byte[KeyLength / 8];
            if (key != null) Array.Copy(key, k, Math.Min(key.Length, k.Length));
            aes.Key = k;
            aes.IV = iv ?? new byte[16];
            aes.Mode = string.Equals(CipherMode, "ecb", StringComparison.OrdinalIgnoreCase) ? System.Security.Cryptography.CipherMode.ECB : System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = PaddingScheme == 0 ? PaddingMode.PKCS7 : PaddingMode.None;
            return aes;
        }

        public string EncryptStringENC(string text)
        {
            using (Aes aes = Cipher())
            {
                byte[] plain = Encoded.Charset(Charset).GetBytes(text);
                return Encoded.Encode(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length), EncodingMode);
            }
        }

        public string DecryptStringENC(string encoded)
        {
            using (Aes aes = Cipher())
            {
                byte[] data = Encoded.Decode(encoded, EncodingMode);
                return Encoded.Charset(Charset).GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string BCryptHash(string password) { return BCrypt.Net.BCrypt.HashPassword(password, BCryptWorkFactor); }

        /// <summary>False, as the library answers, when the stored hash is empty or not a bcrypt hash.</summary>
        public bool BCryptVerify(string password, string hash)
        {
            try { return BCrypt.Net.BCrypt.Verify(password, hash); }
            catch (Exception e) when (e is BCrypt.Net.SaltParseException || e is ArgumentException) { return false; }
        }
    }

    /// <summary>HTML to PDF conversion; the QuaviZo files name the type and call none of its members.</summary>
    public class HtmlToPdf { }
}
