/*
 * Returns Base64 of the text's UTF-8 bytes, so "é" becomes "w6k=".
 */
using System;
using System.Text;

namespace CloudConnect.Utility
{
    public class SimpleBase64
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
