using System.Security.Cryptography;

namespace CloudConnect.Utility
{
    public class Des3
    {
        /// <summary>
        /// 3DES in ECB mode with PKCS7 padding. ECB uses no iv; it is taken for the callers' form.
        /// </summary>
        public static byte[] Des3EncodeECB(byte[] key, byte[] iv, byte[] data)
        {
            return transform(key, data, true);
        }

        public static byte[] Des3DecodeECB(byte[] key, byte[] iv, byte[] data)
        {
            return transform(key, data, false);
        }

        private static byte[] transform(byte[] key, byte[] data, bool encrypt)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            {
                des.Key = key;
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                ICryptoTransform t = encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
