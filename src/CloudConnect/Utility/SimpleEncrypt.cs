/*
 * Encrypts text as 3DES of its UTF-8 bytes and returns it as Base64, and decrypting reverses this.
 * Both directions must get the same useHashing flag, because the flag alone picks the key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CloudConnect.Utility
{
    /// <summary>
    /// Reversible encryption of the saved user id and password, as Base64 text.
    /// </summary>
    public class SimpleEncrypt
    {
        private const string key = "CloudConnect.OfficeAddin.SavedLogon";

        public static string StringEncrypt(string text, bool useHashing)
        {
            byte[] data = Des3.Des3EncodeECB(keyBytes(useHashing), null, Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(data);
        }

        public static string StringDecrypt(string text, bool useHashing)
        {
            // Text that is not Base64 throws FormatException here, before any decryption.
            byte[] data = Des3.Des3DecodeECB(keyBytes(useHashing), null, Convert.FromBase64String(text));
            return Encoding.UTF8.GetString(data);
        }

        private static byte[] keyBytes(bool useHashing)
        {
            if (useHashing)
            {
                // MD5 yields 16 bytes, which 3DES accepts as a two-part key.
                using (MD5 md5 = new MD5CryptoServiceProvider())
                {
                    return md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                }
            }
            // The first 24 characters are all ASCII, so they give exactly 24 bytes, the full
            // three-part 3DES key size.
            return Encoding.UTF8.GetBytes(key.Substring(0, 24));
        }
    }
}
