using System;
using System.Xml;
using CloudConnect.Win32;
using log4net;
using System.Reflection;

namespace CloudConnect.Entity
{
    public class ApiInfo
    {
        public string userID = "";
        public string userPassword = "";
        public string autoDomain = "";
        public PackageInfo pi = null;

        /// <summary>
        /// The assembly version text of the executing assembly, sent as the v= item in both cookie
        /// strings.
        /// </summary>
        public readonly string versionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public readonly string servicePortalURL = "https://sp.cloudportal.example";
        public string serviceGatewayURL = "";
        public string fileRelayURL = "";
        public string infoRelayURL = "";
        public string webRelayURL = "";
        public string navigateURL = "";
        public string tokenString = "";
        public string lastError = "";
        /// <summary>
        /// Status code as text. AAA writes "2" for missing or rejected credentials and "999" for
        /// gateway or transport failures; lastError mirrors it.
        /// </summary>
        public string status = "0";
        public string etagString = "";

        // Last time information
        public long lastActionTime = 0;
        /// <summary>
        /// Only cookieheader reads these. AAA keeps its own private copies of the same four values
        /// for its own cookie.
        /// </summary>
        public long lastActionDelta = 0; 
        public long lastActionLength = 0;
        public string lastActionCommand = "";
        public string url508 = "";
        public string SID = "";

        public bool isPrivate = false;

        private static log4net.ILog log = LogManager.GetLogger("ApiInfo");

        public ApiInfo() { }

        public void parseXml(XmlDocument xDoc)
        {
            // Built first; a response without a package element throws here, before any field of
            // this object is changed.
            pi = new PackageInfo(xDoc);
            etagString = "0";
            XmlNode n = xDoc.DocumentElement;
            this.status = n.SelectSingleNode("status").InnerText;
            lastError = this.status;
            log.Info("requesttoken response status = " + status);
            try
            {
                // auxpasswordurl is optional. SelectSingleNode returns null when it is absent, and
                // the empty catch then leaves url508 with its previous value.
                this.url508 = n.SelectSingleNode("auxpasswordurl").InnerText;
                // Percent-encodes characters that are not allowed in a URI, such as spaces.
                url508 = Uri.EscapeUriString(url508);
            }
            catch
            { }
            // token, inforelay, filerelay and webrelay are required. A missing one throws out of
            // parseXml after status, lastError and url508 have already been updated.
            this.tokenString = n.SelectSingleNode("token").InnerText;
            this.infoRelayURL = "https://" + n.SelectSingleNode("inforelay").InnerText;
            log.Info("requesttoken response inforelay = " + this.infoRelayURL);
            this.fileRelayURL = "https://" + n.SelectSingleNode("filerelay").InnerText;
            log.Info("requesttoken response filerelay = " + this.fileRelayURL);
            this.webRelayURL = "https://" + n.SelectSingleNode("webrelay").InnerText;
            log.Info("requesttoken response webrelay = " + this.webRelayURL);
            try
            {
                // navigate is optional; when it is absent, navigateURL keeps its previous value.
                this.navigateURL = "https://" + n.SelectSingleNode("navigate").InnerText;
                log.Info("requesttoken response navigate = " + this.navigateURL);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Full cookie string: last-action command, time, delta and length, then constant items and
        /// machine details. With no prior action it reads "...;a=;t=0;d=0;l=0;c=0;v=...".
        /// </summary>
        public string cookieheader
        {
            get
            {
                return "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand +
                        ";t=" + lastActionTime +
                        ";d=" + lastActionDelta +
                        ";l=" + lastActionLength +
                        ";c=0" +
                        ";v=" + versionString +
                        ";EEE_MANU=" + EEE_MANU +
                        ";EEE_PROD=" + EEE_PROD +
                        ";OS_VER=" + OS_VER +
                        ";sid=" + SID;
            }
        }

        /// <summary>
        /// Same as cookieheader but without the a, t, d and l last-action items.
        /// </summary>
        public string cookieshort
        {
            get
            {
                return "Cookie=OMNISTORE_VER=1_0;c=0" +
                        ";v=" + versionString +
                        ";EEE_MANU=" + EEE_MANU +
                        ";EEE_PROD=" + EEE_PROD +
                        ";OS_VER=" + OS_VER +
                        ";sid=" + SID;
            }
        }

        private string _OS_VER = null;
        private string OS_VER
        {
            get
            {
                // Major and minor OS version separated by a space, so version 6.1 gives "6 1".
                if (string.IsNullOrEmpty(_OS_VER)) _OS_VER = Convert.ToString(System.Environment.OSVersion.Version.Major)
                    + " " + Convert.ToString(System.Environment.OSVersion.Version.Minor);
                return _OS_VER;
            }
        }

        private string _EEE_MANU = null;
        private string EEE_MANU
        {
            get
            {
                // The cache test is IsNullOrEmpty, so a lookup that returns an empty string is
                // repeated on every read.
                if (string.IsNullOrEmpty(_EEE_MANU)) _EEE_MANU = WmiHandler.get_ComputerSystemManufacturer();
                return _EEE_MANU;
            }
        }

        private string _EEE_PROD = null;
        private string EEE_PROD
        {
            get
            {
                if (string.IsNullOrEmpty(_EEE_PROD)) _EEE_PROD = WmiHandler.get_ComputerSystemModel();
                return _EEE_PROD;
            }
        }
    }

}
