/*
 * Logs a user in to the service in two steps. requestServiceGateway asks the portal for a gateway
 * host. requestToken then asks that gateway for a session token, calling requestServiceGateway
 * itself when no gateway URL is known yet. Both steps post XML through postData, which reads proxy
 * and upload-speed settings from the current user's registry, adds cookie and HMAC-SHA1
 * authorization headers, and records the timing of the call for the next cookie. Results and
 * failure codes go into the static apiInfo that all instances share; failures are stored there as
 * status codes instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using log4net;
using CloudConnect.Entity;
using Microsoft.Win32;
using System.Threading;

namespace CloudConnect.Utility
{
    public class AAA
    {
        static ILog log = LogManager.GetLogger("AAA");
        private FileInfo fnormal, backup, sync;
        private enum LOGCONFIG : int { normal = 0, backup, sync };
        private LOGCONFIG config = LOGCONFIG.normal;
        /// <summary>
        /// Static, so every AAA instance reads and writes the same object. Each constructor call
        /// overwrites its SID.
        /// </summary>
        public static ApiInfo apiInfo = new ApiInfo();
        public static Dictionary<string, ApiInfo> ApiInfos = new Dictionary<string, ApiInfo>();

        public string userAuxPassword = "";
        public string userLanguage = "";
        public string encryptedAPI = "";
        public string lastTokenString = "";
        public string proxyIP = "";
        public string proxyPort = "";
        public string proxyID = "";
        public string proxyPassword = "";
        public string proxyDomain = "";
        /// <summary>
        /// "Y" means use the proxy settings below, "A" means detect the system proxy, and any other
        /// value means no proxy. postData reloads this field and the proxy fields from the registry
        /// on every call.
        /// </summary>
        public string enableProxy = "0";

        // Last time information
        private long lastActionTime = 0;
        /// <summary>
        /// Written by postData after each successful response and read by the cookie property, so
        /// each request reports the timing of the one before it.
        /// </summary>
        private long lastActionDelta = 0;  // in ms
        private long lastActionLength = 0;
        private string lastActionCommand = "";

        public string eth0MACAddress = "";
        public string stringUUID = "";
        public string stringManufacturer = "";
        public string stringProductName = "";
        public string stringSystemSerialNumber = "";
        public string strOS = "";        
        public string reg_prefix = "Software\\";

        private string SID = "";
        private string ProgKey = "";

        /// <summary>
        /// ProgKey is used later as the DES3 key for the password, as the HMAC key for the
        /// authorization header, and as a field in private-mode token requests.
        /// </summary>
        public AAA(string SID, string ProgKey)
        {
            apiInfo.SID = SID;
            this.SID = SID;
            this.ProgKey = ProgKey;
        }

        public void requestServiceGateway()
        {
            string payLoad = "";
            string strResult = "";
            log.Info("start requestServiceGateway");
            try
            {
                XmlNodeList nl;
                XmlDocument xd = new XmlDocument();

                // Returns before any request when the credentials are empty or equal the literal
                // "user", marking status "2".
                if ((apiInfo.userID == "") || (apiInfo.userPassword == "") || (apiInfo.userID == "user"))
                {
                    apiInfo.status = "2";
                    apiInfo.lastError = "2";
                    return;
                }

                #region XML
                try
                {
                    XmlDocument r_xml = new XmlDocument();
                    XmlElement requestgateway = r_xml.CreateElement("requestservicegateway");
                    r_xml.AppendChild(requestgateway);

                    XmlElement userid = r_xml.CreateElement("userid", "");
                    // The user ID is sent with autoDomain appended directly, with no separator.
                    userid.InnerText = apiInfo.userID + apiInfo.autoDomain;
                    requestgateway.AppendChild(userid);

                    // The stored userPassword is sent as is; no hashing happens in this method.
                    XmlElement tt = r_xml.CreateElement("hashpwd", "");
                    tt.InnerText = apiInfo.userPassword;
                    requestgateway.AppendChild(tt);

                    tt = r_xml.CreateElement("language", "");
                    tt.InnerText = userLanguage;
                    requestgateway.AppendChild(tt);

                    tt = r_xml.CreateElement("service", "");
                    tt.InnerText = "1";
                    requestgateway.AppendChild(tt);

                    tt = r_xml.CreateElement("time", "");
                    // Uses the current culture's date format.
                    tt.InnerText = DateTime.Now.ToString();
                    requestgateway.AppendChild(tt);

                    tt = r_xml.CreateElement("ignoredomain", "");
                    tt.InnerText = "1";
                    requestgateway.AppendChild(tt);

                    payLoad = r_xml.OuterXml;
                    tt = null;
                    requestgateway = null;
                    r_xml = null;
                }
                catch { }
                #endregion

                #region processing data
                // postData returns "<status>999</status>" on any failure. Status 2 is detected by
                // a substring match before any parsing.
                strResult = postData(apiInfo.servicePortalURL + "/member/requestservicegateway/", payLoad);
                if (strResult.IndexOf("<status>2</status>") != -1)
                {
                    log.Error("requestServiceGateway Status = 2");
                    apiInfo.status = "2";
                    apiInfo.lastError = "2";
                    return;
                }
                // Throws on text that is not XML. That exception goes to the outer catch, which
                // sets 999.
                xd.LoadXml(strResult);
                #endregion

                #region get SG url
                try
                {
                    // The response root must be requestservicegateway. Otherwise Item(0) is null,
                    // the outer try catches the error, and the empty-URL check below sets 999.
                    nl = xd.SelectNodes("requestservicegateway");
                    log.Info("serviceGatewayURL status = " + nl.Item(0).SelectNodes("status").Item(0).InnerText);
                    try
                    {
                        // In private mode only wesservicegateway is accepted. In public mode
                        // servicegateway is preferred; if it is missing, wesservicegateway is used
                        // and the object switches to private mode, which changes the request that
                        // requestToken builds.
                        if (apiInfo.isPrivate)
                        {
                            apiInfo.serviceGatewayURL = nl.Item(0).SelectNodes("wesservicegateway").Item(0).InnerText;
                            log.Info("private serviceGatewayURL" + apiInfo.serviceGatewayURL);
                        } 
                        else 
                        {
                            XmlNodeList n2 = nl.Item(0).SelectNodes("servicegateway");
                            if (n2.Count > 0)
                            {
                                apiInfo.serviceGatewayURL = n2.Item(0).InnerText;
                                log.Info("public serviceGatewayURL" + apiInfo.serviceGatewayURL);
                            }
                            else
                            {
                                n2 = nl.Item(0).SelectNodes("wesservicegateway");
                                if (n2.Count > 0)
                                {
                                    apiInfo.isPrivate = true;
                                    apiInfo.serviceGatewayURL = n2.Item(0).InnerText;
                                    log.Info("private serviceGatewayURL" + apiInfo.serviceGatewayURL);
                                }
                            }
                        }
                    }
                    catch { apiInfo.serviceGatewayURL = ""; }
                    log.Info("serviceGatewayURL = " + apiInfo.serviceGatewayURL);
                }
                catch { }

                if (String.IsNullOrEmpty(apiInfo.serviceGatewayURL))
                {
                    apiInfo.status = "999";
                    apiInfo.lastError = "999";
                    return;
                }
                #endregion
                // The scheme is added only after the host has been checked as non-empty.
                apiInfo.serviceGatewayURL = "https://" + apiInfo.serviceGatewayURL;
                xd = null;
            }
            catch (Exception ex)
            {
                // Clears the gateway URL so that the next requestToken asks for the gateway again.
                log.Error("requestServiceGateway error : " + ex.Message);
                apiInfo.status = "999";
                apiInfo.lastError = "999";
                apiInfo.serviceGatewayURL = "";
            }
        }

        /// <summary>
        /// Returns "0" after a successful parse into apiInfo, "2" for rejected credentials, the
        /// server's own status text for other replies, "" when no gateway can be found, and "999"
        /// on an exception.
        /// </summary>
        public string requestToken()
        {
            string payLoad = "";
            string resultStr = null;
            XmlDocument xd = new XmlDocument();
            log.Info("start requesttoken");
            try
            {
                #region check ServiceGatewayURL
                // Gets the gateway on first use. If requestServiceGateway left the URL empty, its
                // lastError is copied into status and "" is returned.
                if (string.IsNullOrEmpty(apiInfo.serviceGatewayURL))
                {
                    log.Info("serviceGatewayURL is null");
                    requestServiceGateway();
                    if (apiInfo.serviceGatewayURL == "")
                    {
                        apiInfo.status = apiInfo.lastError;
                        return "";
                    }
                }
                #endregion

                #region build request XML
                Encoding encoding = Encoding.UTF8;

                // The UTF-8 bytes of ProgKey are the DES3 key. Only the Base64 ciphertext (sTry)
                // goes into a request, and only in private mode.
                byte[] bKeys = new UTF8Encoding().GetBytes(ProgKey);
                byte[] iv = new byte[] { 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8 };
                byte[] bEcbData = encoding.GetBytes(apiInfo.userPassword);

                //加密
                byte[] btryData = Des3.Des3EncodeECB(bKeys, iv, bEcbData);

                //解密
                byte[] btryTest = Des3.Des3DecodeECB(bKeys, iv, btryData);

                //測試
                string sTry = Convert.ToBase64String(btryData);
                string sTest = System.Text.Encoding.UTF8.GetString(btryTest);

                // Public mode sends this value: the MD5 of the lower-cased password in UTF-8, as
                // 32 upper-case hex characters once BitConverter's dashes are removed.
                System.Security.Cryptography.MD5 md = new System.Security.Cryptography.MD5CryptoServiceProvider();
                string pd = BitConverter.ToString(md.ComputeHash(System.Text.Encoding.UTF8.GetBytes(apiInfo.userPassword.ToLower()))).Replace("-", "");
                md = null;

                if (!apiInfo.isPrivate)
                {
                    try
                    {
                        XmlDocument r_xml = new XmlDocument();
                        XmlElement aaa = r_xml.CreateElement("aaa");
                        r_xml.AppendChild(aaa);
                        XmlElement tt = r_xml.CreateElement("userid", "");
                        tt.InnerText = apiInfo.userID + apiInfo.autoDomain;
                        aaa.AppendChild(tt);
                        tt = r_xml.CreateElement("password", "");
                        tt.InnerText = pd;
                        aaa.AppendChild(tt);
                        // The previous token is sent only when one is set.
                        if (!string.IsNullOrEmpty(lastTokenString))
                        {
                            tt = r_xml.CreateElement("token", "");
                            tt.InnerText = lastTokenString;
                            aaa.AppendChild(tt);
                        }
                        if (!string.IsNullOrEmpty(userAuxPassword))
                        {
                            tt = r_xml.CreateElement("auxpassword", "");
                            tt.InnerText = userAuxPassword;
                            aaa.AppendChild(tt);
                        }

                        tt = r_xml.CreateElement("time", "");
                        tt.InnerText = DateTime.Now.ToString();
                        aaa.AppendChild(tt);
                        payLoad = r_xml.OuterXml;
                        tt = null;
                        aaa = null;
                        r_xml = null;
                        resultStr = postData(apiInfo.serviceGatewayURL + "/member/requesttoken/", payLoad);
                    }
                    catch (Exception ex) { }
                }
                else
                {
                    // Private mode sends the encrypted password and ProgKey instead of the MD5
                    // hash, and uses Environment.TickCount (milliseconds since system start) as
                    // its time value.
                    try
                    {
                        XmlDocument r_xml = new XmlDocument();
                        XmlElement aaa = r_xml.CreateElement("aaa");
                        r_xml.AppendChild(aaa);
                        XmlElement tt = r_xml.CreateElement("userid", "");
                        tt.InnerText = apiInfo.userID + apiInfo.autoDomain;
                        aaa.AppendChild(tt);
                        tt = r_xml.CreateElement("symmetrypwd", "");
                        tt.InnerText = sTry;
                        aaa.AppendChild(tt);
                        tt = r_xml.CreateElement("progkey", "");
                        tt.InnerText = ProgKey;
                        aaa.AppendChild(tt);
                        if (lastTokenString != "")
                        {
                            tt = r_xml.CreateElement("token", "");
                            tt.InnerText = lastTokenString;
                            aaa.AppendChild(tt);
                        }
                        tt = r_xml.CreateElement("time", "");
                        tt.InnerText = System.Environment.TickCount.ToString();
                        aaa.AppendChild(tt);
                        payLoad = r_xml.OuterXml;
                        tt = null;
                        aaa = null;
                        r_xml = null;
                        resultStr = postData(apiInfo.serviceGatewayURL + "/member/requesttoken/", payLoad);
                    }
                    catch { }
                }
                #endregion

                #region check result
                if (resultStr.IndexOf("<status>2</status>") != -1)
                {
                    apiInfo.status = "2";
                    apiInfo.lastError = "2";
                    return "2";
                }
                else if (resultStr.IndexOf("<status>0</status>") > 0)
                {
                    // Only status-0 replies reach parseXml. If a required node is missing, it
                    // throws into the outer catch.
                    xd.LoadXml(resultStr);
                    apiInfo.parseXml(xd);
                    return "0";
                }
                else
                {
                    // For any other status the text of the first status element is returned and
                    // apiInfo is left unchanged. A transport failure therefore returns "999", and
                    // a reply with no status element returns "".
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"<status>(.*?)</status>");
                    System.Text.RegularExpressions.Match m = r.Match(resultStr);
                    return m.Groups[1].ToString();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Clears the token and gateway so that the next call starts over from
                // requestServiceGateway.
                log.Error("requesttoken error:" + ex.Message);
                apiInfo.status = "999";
                apiInfo.lastError = "999";
                apiInfo.tokenString = "";
                apiInfo.serviceGatewayURL = "";
                return apiInfo.status;
            }
        }

        /// <summary>
        /// Sends dataStr to rUrl and returns the whole response body. Any exception becomes
        /// "&lt;status&gt;999&lt;/status&gt;", so callers handle transport errors like a server
        /// status.
        /// </summary>
        private string postData(string rUrl, string dataStr)
        {
            int iUploadSpeed = 0;
            string checkResult = "";
            try
            {
                WebRequest tmpWR = WebRequest.Create(rUrl);
                if (dataStr.Length > 0) { tmpWR.Method = "POST"; } else { tmpWR.Method = "GET"; }
                // CreateSubKey opens or creates the key. Every request writes the current local
                // time under SystemTrayStatus as year/month/day hour:minute:second without zero
                // padding.
                RegistryKey omsRegKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                omsRegKey.SetValue("SystemTrayStatus", DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);
                try
                {
                    // A missing UploadSpeedInKbps converts from null to 0, which means no
                    // throttling, and a missing UseProxy leaves enableProxy null, which means no
                    // proxy. A non-numeric or non-string value throws instead, and the catch falls
                    // back to auto-detection.
                    iUploadSpeed = Convert.ToInt32((string)omsRegKey.GetValue("UploadSpeedInKbps"));
                    enableProxy = (string)omsRegKey.GetValue("UseProxy");
                    proxyID = (string)omsRegKey.GetValue("ProxyUID");
                    proxyPassword = (string)omsRegKey.GetValue("ProxyPassword");
                    proxyIP = (string)omsRegKey.GetValue("ProxyUrl");
                    proxyPort = (string)omsRegKey.GetValue("ProxyPort");
                }
                catch
                {
                    iUploadSpeed = 0;
                    enableProxy = "A";
                    proxyID = "";
                    proxyPassword = "";
                    proxyIP = "";
                    proxyPort = "";
                }
                omsRegKey.Close();
                omsRegKey = null;
                if (enableProxy == "Y")
                {
                    // Expect100Continue is a process-wide setting, so turning it off here affects
                    // every later request in the process.
                    ServicePointManager.Expect100Continue = false;
                    string proxyStr = "http://" + proxyIP + ":" + proxyPort + "/";
                    WebProxy wp = new WebProxy(proxyStr);
                    if (proxyID.Length > 0)
                    {
                        NetworkCredential nc = new NetworkCredential(proxyID, proxyPassword);
                        if (proxyDomain.Length > 0)
                        {
                            // proxyDomain is never loaded from the registry, so it keeps whatever
                            // value the field already holds.
                            nc.Domain = proxyDomain;
                        }
                        wp.Credentials = nc;
                    }
                    tmpWR.Proxy = wp;
                }
                else if (enableProxy == "A")
                {
                    log.Info("Auto detect proxy");
                    int proxyEnable = 0;
                    string proxyServer = "";
                    // Reads the current user's system proxy settings. A missing ProxyEnable value
                    // fails the int cast and is treated as disabled.
                    RegistryKey iertCUKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\");
                    try
                    {
                        proxyEnable = (int)iertCUKey.GetValue("ProxyEnable");
                        proxyServer = (string)iertCUKey.GetValue("ProxyServer");
                        // ProxyServer may be a single host:port or a list per protocol. The http=
                        // entry is taken from a list, so "http=p1:8080;https=p2:443" gives
                        // "p1:8080"; with no http= entry the whole string is used.
                        string[] proxyInfos = proxyServer.Split(';');
                        for (int j = 0; j < proxyInfos.Length; j++)
                        {
                            if (proxyInfos[j].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyInfos[j].Substring(proxyInfos[j].IndexOf("http=") + 5);
                            }
                        }
                        log.Info("ProxyEnable = " + Convert.ToString(proxyEnable));
                        log.Info("proxyServer = " + proxyServer);
                    }
                    catch
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    iertCUKey.Close();
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;
                        WebProxy wp = new WebProxy(proxyServer);
                        wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                        tmpWR.Proxy = wp;
                        log.Info("proxy setting ok!");
                    }
                    else
                        tmpWR.Proxy = null;
                }
                else
                    tmpWR.Proxy = null;

                // Both headers are built fresh for each request, and the cookie carries the timing
                // of the previous call.
                tmpWR.Headers.Add("Cookie", cookie);
                tmpWR.Headers.Add("Authorization", authorization);
                UTF8Encoding encoding = new UTF8Encoding();

                Stream s;
                byte[] bytes = encoding.GetBytes(dataStr);
                // ContentLength is the UTF-8 byte count, while lastActionLength below records
                // dataStr.Length in characters; the two differ for non-ASCII text.
                tmpWR.ContentLength = bytes.Length;

                s = tmpWR.GetRequestStream();
                // Sends the body in 1024-byte chunks and sleeps 1000/sp milliseconds after each
                // one. With sp = 4 that is 250 ms per chunk, about 4 KB per second. Integer
                // division gives no sleep once sp is above 1000.
                if (iUploadSpeed > 0)
                {
                    int sp = iUploadSpeed;
                    for (int i = 0; i < bytes.Length; i = i + 1024)
                    {
                        if (bytes.Length - i < 1024)
                            s.Write(bytes, i, bytes.Length - i);
                        else 
                            s.Write(bytes, i, 1024);
                        Thread.Sleep(1000 / sp); //1K / sp = send spead
                    }
                }
                else
                    s.Write(bytes, 0, bytes.Length);

                s.Close();

                // t1 is taken after the body has been sent, so the delta covers only the wait for
                // the response and the reading of it.
                DateTime t1 = DateTime.Now;
                WebResponse tmpWS = tmpWR.GetResponse();
                StreamReader tmpSR = new StreamReader(tmpWS.GetResponseStream(), encoding);

                char[] cbuffer = new char[257];
                int byteRead = tmpSR.Read(cbuffer, 0, 256);

                string tmps;

                // Reads the response 256 characters at a time and appends each block to
                // checkResult until Read returns 0.
                while (byteRead > 0)
                {
                    tmps = new string(cbuffer, 0, byteRead);
                    checkResult = checkResult + tmps;
                    byteRead = tmpSR.Read(cbuffer, 0, 256);
                    tmps = null;
                }
                tmpWS.Close();
                DateTime t2 = DateTime.Now;
                // Stored as DateTime ticks (100-nanosecond units), and only after a successful
                // response.
                lastActionTime = t2.Ticks;
                lastActionDelta = (long)((t2 - t1).TotalMilliseconds);
                lastActionCommand = rUrl;
                lastActionLength = dataStr.Length;

                encoding = null;
                tmpSR = null;
                cbuffer = null;
                return checkResult;
            }
            catch
            {
                return "<status>999</status>";
            }
        }

        /// <summary>
        /// Same layout as ApiInfo.cookieheader, but it uses this instance's last-action fields and
        /// the stringManufacturer and stringProductName fields rather than WMI lookups.
        /// </summary>
        private string cookie
        {
            get
            {
                return "Cookie=OMNISTORE_VER=1_0;a=" + lastActionCommand +
                        ";t=" + lastActionTime +
                        ";d=" + lastActionDelta +
                        ";l=" + lastActionLength +
                        ";c=0" +
                        ";v=" + apiInfo.versionString +
                        ";EEE_MANU=" + stringManufacturer +
                        ";EEE_PROD=" + stringProductName +
                        ";OS_VER=" + Convert.ToString(System.Environment.OSVersion.Version.Major) + " " + Convert.ToString(System.Environment.OSVersion.Version.Minor) +
                        ";sid=" + SID;
            }
        }

        /// <summary>
        /// The nonce equals the timestamp. The base string
        /// "nonce=T&amp;signature_method=HMAC-SHA1&amp;timestamp=T" is URL-encoded and signed with
        /// ProgKey, and the header reads
        /// signature_method="HMAC-SHA1",timestamp="T",nonce="T",signature="S".
        /// </summary>
        private string authorization
        {
            get
            {
                string authentication = "HMAC-SHA1";
                string timestamp = Convert.ToString(Times.GetTimestamp(DateTime.Now));
                string nonce = timestamp;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("nonce=").Append(nonce).Append("&signature_method=").Append(authentication).Append("&timestamp=").Append(timestamp);
                string baseString = Crypto.UrlEncodeUpperCase(sb.ToString());
                string sig = Crypto.doHMacSH1(baseString, ProgKey);
                System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
                sb2.Append("signature_method=\"").Append(authentication).Append("\",").Append("timestamp=\"").Append(timestamp).Append("\",").
                    Append("nonce=\"").Append(nonce).Append("\",").Append("signature=\"").Append(sig).Append("\"");
                return sb2.ToString();
            }
        }
    }
}
