/*
 * RSA-decrypts hex-encoded strings with an embedded private key, compares two SecureStrings byte
 * by byte, and hashes and checks passwords with bcrypt. Both decrypt methods catch every exception
 * and return an empty string, so callers get "" for empty input and for failure alike.
 * passwordHash and verifieHash agree on the empty case: an empty password hashes to "", and an
 * empty password with an empty hash verifies as true.
 */
#region USING


using System;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Chilkat;
using DevExpress.Xpf.Core;
using Google.Apis.Auth.OAuth2;
using static System.Net.WebRequestMethods;
using Google.Apis.Drive.v2.Data;
using DevExpress.Xpf.Docking;
using Google.Apis.Drive.v2;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Net;

#endregion USING

namespace QuaviZo
{
    /// <summary>
    /// Application Class
    /// </summary>
    public partial class App : Application
    {
        #region PASSWORD

        //decrypt login/pass
        public string decryptString1(string source)
        {
            // Stays empty if key import or decryption throws, because the catch discards the
            // exception.
            String outStr = "";

            try
            {
                Rsa rsa = new Rsa();
                Rsa rsaDec = new Rsa();
                //  The input hex string is ANSI, so if we're receiving
                //  the "outStr" as a .NET string, first convert to UTF-8 bytes:
                rsaDec.Charset = "utf-8";
                rsaDec.EncodingMode = "hex";  // indicates that the private string is hex
                string prvKey = "<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
                bool success = rsaDec.ImportPrivateKey(prvKey);
                
                // False selects PKCS#1 v1.5 padding, while decryptString below uses OAEP, so a
                // ciphertext decrypts only through the method matching its padding.
                bool fOaepPad = false;
                outStr = rsaDec.DecryptStringENC(source, fOaepPad);

            }
            catch (Exception ex)
            {

            }
            return outStr;
        }


        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        public string decryptString(string source)
        {
            // Null or empty input returns "" before any RSA object is built.
            if (source == null || source == "") return "";
            String outStr = "";

            try
            {
                Rsa rsaDec = new Rsa();
                //  The input hex string is ANSI, so if we're receiving
                //  the "outStr" as a .NET string, first convert to UTF-8 bytes:
                rsaDec.Charset = "utf-8";
                rsaDec.EncodingMode = "hex";  // indicates that the private string is hex

                string prvKey = "<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
                
                bool success = rsaDec.ImportPrivateKey(prvKey);

                bool fOaepPad = true;
                outStr = rsaDec.DecryptStringENC(source, fOaepPad);

            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller still receives the empty outStr.
                AjouteDebugPart("decryptString error :"+ex.Message.ToString());
            }
            return outStr;
        }

        public bool secureStringCompare(System.Security.SecureString ss1, System.Security.SecureString ss2)
        {
            
            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                // A BSTR keeps its byte length in the four bytes before the pointer, so for "ab"
                // both lengths are 4 and the loop covers every UTF-16 byte.
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2)
                {
                    for (int x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        // Returns on the first differing byte; the finally block still runs.
                        if (b1 != b2) return false;
                    }
                }
                else return false;
                return true;
            }
            finally
            {
                // The IntPtr.Zero checks skip freeing a BSTR whose conversion threw before
                // allocation.
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
            }
        }

        public string passwordHash(string password)
        {
            if (password == "") return "";
            Crypt2 crypt = new Crypt2();
            // A factor of 10 means 2^10 key-expansion rounds.
            crypt.BCryptWorkFactor = 10;  // Increasing by 1 doubles the work and time. Valid range is 4 through 31.
            return crypt.BCryptHash(password);

        }

        public bool verifieHash(string password, string hash)
        {
            // Only both-empty short-circuits; an empty password against a real bcrypt hash still
            // goes to BCryptVerify.
            if (password=="" && hash=="") return true;
            Crypt2 crypt = new Crypt2();

            return crypt.BCryptVerify(password, hash);
        }
        #endregion
    }
}
