/*
 * Reads and writes string values under one subkey of HKEY_CURRENT_USER named by APPKEY. Credential
 * values pass through Utility.SimpleEncrypt when written and when read back.
 */
using Microsoft.Win32;

namespace CloudConnect.Win32
{
    public class RegistryHandler
    {
        public static string APPKEY = @"Software\OBSAZA\JalvaNia\OfficeAddin";


        public static string getShowWelcomePage( )
        {
            return getString("ShowWelcomePage", "");
        }
        public static void setPercentage(string msg )
        {
            setString("Percentage",msg);
        }
        /// <summary>
        /// Returns the decrypted stored user ID, or "" whenever StringDecrypt throws.
        /// </summary>
        public static string GetUid(string pcid)
        {
            string tmp = getString("USERID");
            try
            {
                return Utility.SimpleEncrypt.StringDecrypt(tmp, true);
            }
            catch { return ""; }
        }
        public static string GetPwd(string pcid)
        {
            string tmp = getString("USERPASSWORD");
            try
            {
                return Utility.SimpleEncrypt.StringDecrypt(tmp, true);
            }
            catch { return "";  }
        }
        public static string GetDomain()
        {
            return getString("DOMAIN");
        }

        /// <summary>
        /// The gateway is stored unencrypted under DOMAIN, which GetDomain reads back as is.
        /// </summary>
        public static void PutUidPwd( string uid, string pwd, string pcid, string sgw)
        {
            setString("USERID", Utility.SimpleEncrypt.StringEncrypt(uid,true));
            setString("USERPASSWORD", Utility.SimpleEncrypt.StringEncrypt(pwd, true));
            setString("DOMAIN", sgw);

           
        }
      

        public static  string getString(string key)
        {
          return  getString(key, null);  
        }

        public static string getString(string key, string def)
        {
            // CreateSubKey opens the key and creates it if it is missing, so a missing key does
            // not cause an error; each call opens and closes its own handle.
            RegistryKey regkey = Registry.CurrentUser.CreateSubKey(APPKEY);
            object obj = regkey.GetValue(key, def);
            regkey.Close();
            regkey = null;
            // GetValue returns def when the name is absent, so null comes back only when def is
            // null; a non-string value such as a DWORD makes the cast throw.
            if (obj == null) return null;
            return (string)obj;
        
        }


        private static void setString(string key, string val)
        {
            RegistryKey regkey = Registry.CurrentUser.CreateSubKey(APPKEY);   
            regkey.SetValue(key, val);
            regkey.Close();
            regkey = null;
        }
      
    }
}
