using System;
using System.Security.Cryptography;
using System.Text;

namespace CloudConnect.Utility
{
    public class Crypto
    {
        /// <summary>
        /// URL-encodes text with upper-case %XX escapes.
        /// </summary>
        public static string UrlEncodeUpperCase(string text)
        {
            return Uri.EscapeDataString(text);
        }

        /// <summary>
        /// Base64 of the HMAC-SHA1 of the UTF-8 data, keyed with the UTF-8 key.
        /// </summary>
        public static string doHMacSH1(string data, string key)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }
    }
}
