/*
 * Uploads a local file to a web relay service in resumable steps and downloads files back, keeping
 * progress and resume state in the current user's registry. uploadAFile hashes the file with
 * SHA-512, looks up a stored transaction ID for that path and hash, and calls initbinaryupload,
 * retrying once with a looked-up file ID when the server answers status 214. It then either
 * finishes at once when the init reply carries a file ID, or streams the bytes after the server's
 * offset through UploadBinaryFile and calls finishbinaryupload. The transaction ID is saved after
 * a good init and deleted after a good finish or a failed init, so an interrupted upload can
 * resume on a later call. Callers fill the public fields, call uploadAFile or downloadFile, and
 * read the outcome from returnResponseXML.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Threading;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;
namespace CloudConnect.Utility
{
    /// <summary>
    /// One instance describes one transfer. The public fields are its inputs and returnResponseXML
    /// is its output, so the fields must be set before uploadAFile or downloadFile is called.
    /// </summary>
    public class webUpload
    {
        //Log4Net Declaration    
        private enum LOGCONFIG { normal = 0, backup = 1, sync = 2 };
        /// <summary>
        /// A single static logger shared by every instance; all messages pass through debugLog.
        /// </summary>
        private static readonly ILog log = log4net.LogManager.GetLogger("webUpload");

        private FileInfo fnormal;
        private FileInfo backup;
        private FileInfo sync;

        /// <summary>
        /// Local file that downloadFile writes to. It is passed to downloadFileFromWeb as both the
        /// local and the original file name.
        /// </summary>
        public string downloadPath = "";
        /// <summary>
        /// Server file ID placed after fi= in the directdownload URL.
        /// </summary>
        public string downloadFileID ="";
        /// <summary>
        /// Outcome of the last upload or download. Uploads leave the server's XML here, a built
        /// finish document for a dedup hit, or "&lt;status&gt;999&lt;/status&gt;" when the resume
        /// step fails. A download writes it only on failure, and the exception path of uploadAFile
        /// leaves it unchanged, so a stale value can survive.
        /// </summary>
        public string returnResponseXML ="";
        /// <summary>
        /// Plain file name. getCurrentFileID searches the parent folder for it, and UploadFileEx
        /// sends it as the multipart filename.
        /// </summary>
        public string fileName ="";
        /// <summary>
        /// Server folder ID, sent as pa= on init and as parent in the propfind lookup.
        /// </summary>
        public string parentFolderID ="";
        /// <summary>
        /// Set to 100 only in the catch blocks of UploadBinaryFile and UploadFileEx; normal
        /// progress goes to the registry through setPercentage.
        /// </summary>
        public int    progressValue = 0;
        /// <summary>
        /// URI-escaped into the at= parameter of both init calls.
        /// </summary>
        public string attributeString = "";
        /// <summary>
        /// "" or "system.new" mean the server has no copy yet. Any other value is sent as fi=,
        /// makes the init reply's latestchecksum be read, and adds lsg= to the finish call. A
        /// status 214 lookup may replace it.
        /// </summary>
        public string fileID = "";
        /// <summary>
        /// File that is actually hashed, sized and streamed. Registry transaction keys and the
        /// existence checks during upload use originalFilePath instead, so the two may name
        /// different files.
        /// </summary>
        public string filePath = "";
        //原始檔案路徑,用來紀錄索引檔案狀態
        public string originalFilePath = "";
        /// <summary>
        /// Inserted into every per-user registry path for transactions and processing state, and
        /// into the propfind request.
        /// </summary>
        public string userID = "";
        /// <summary>
        /// Sent URI-escaped as na=; this class does not encode it.
        /// </summary>
        public string base64FileName ="";
        //Indicates is the backup process
        public bool isBackup = false;
        //使用者的mySync目錄路徑
        public string mainSyncFolderPath = "";
        public bool isFileDedup = false;

        public string[] specialFolderLastChangeSeq = new string[100];
        public string[] specialFolderIDList = new string[100];
        public string[] specialFolderDisplayList = new string[100];
        public string[] specialFolderLocalPathList = new string[100];
        public int specialFolderListCount = 0;

        /// <summary>
        /// Epoch base for lastActionTime. It is subtracted from DateTime.Now, so the seconds count
        /// from local midnight of that day; a finish exactly one day later gives 86400.
        /// </summary>
        private System.DateTime unix_start_time = new System.DateTime(1970,1,1);

        /// <summary>
        /// When true, both init calls carry ir=1.
        /// </summary>
        public bool isLostFile = false;

        private string etagString = "";

        /// <summary>
        /// Certificate policy that accepts a certificate only when the reported problem code is 0.
        /// </summary>
        internal class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
        {
            public TrustAllCertificatePolicy()
            { } public bool CheckValidationResult(ServicePoint sp,

            System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest req, int problem)
            {
                return problem == 0;
            }
        }

        /// <summary>
        /// Runs the whole upload: hash, init, optional retry, resume and finish. The result is
        /// written to returnResponseXML and nothing is returned. Exceptions are caught, logged and
        /// swallowed.
        /// </summary>
        public void uploadAFile()
        {
            WebClient webClient;

            try
            {
                debugLog("INFO","upload a file start:"+ originalFilePath);
                string response;
                string fileid = "";
                //checksum for Overwrite case
                string latestchecksum = "";
                long offset = 0;
                string transactionID ="";
                XmlDocument xml = new System.Xml.XmlDocument();
                //Marked the file is on indexing progress.
                updateIndexingStatus("1");

                XmlNodeList xRoot;
                SHA512 sha512 = new SHA512Managed(); 
				// Opened with FileShare.ReadWrite so hashing still works while another program
				// holds the file open for writing. The indexing flag is "1" only around this hash;
				// if the hash throws, the catch below resets it.
				FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byte[] result = sha512.ComputeHash(fs);
                updateIndexingStatus("0");
                // The 64 hash bytes become 128 lowercase hex characters, for example bytes AB and
                // 01 give "ab01". The result is sent as sg= and is part of the registry
                // transaction key, so changed content gets its own resume slot.
                string key = BitConverter.ToString(result).Replace("-", "").ToLower();
                fs.Close();
                //Checking files for transaction break
                transactionID = getTransID(originalFilePath,key);
                // An empty ID means no earlier interrupted upload of the same content from the
                // same path. Otherwise it is sent as tx= so the server can continue that
                // transaction.
                debugLog("INFO", "got transaction ID:" + transactionID);

                // The WebClient carries only the init and finish calls; the byte stream goes
                // through UploadBinaryFile's own HttpWebRequest.
                webClient = new WebClient();

                int throttle = 0;
                string isUseProxy = "";
                string proxyUID = "";
                string proxyPwd = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                RegistryKey mAddInKey;
                // CreateSubKey opens the settings key or creates it, so the reads below never run
                // against a null key.
                mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                try
                {
                    // A missing string value comes back as null and Convert.ToInt32 turns null
                    // into 0. A value of another registry type makes the cast throw and falls to
                    // the defaults below.
                    throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                    isUseProxy = (string)mAddInKey.GetValue("UseProxy");
                    proxyUID = (string)mAddInKey.GetValue("ProxyUID");
                    proxyPwd = (string)mAddInKey.GetValue("ProxyPassword");
                    proxyUrl = (string)mAddInKey.GetValue("ProxyUrl");
                    proxyPort = (string)mAddInKey.GetValue("ProxyPort");
                }
                catch
                {
                    // On a failed read the defaults select "A", which follows the system Internet
                    // Settings proxy.
                    throttle = 0;
                    isUseProxy = "A";
                    proxyUID = "";
                    proxyPwd = "";
                    proxyUrl = "";
                    proxyPort = "";
                }
                mAddInKey.Close();

                //Get Proxy Setting
                if (isUseProxy == "Y")
                {
                    // Expect100Continue is a process-wide ServicePointManager setting, so turning
                    // it off here also affects every later request in the process.
                    ServicePointManager.Expect100Continue = false;
                    string proxyAddress = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wbP = new WebProxy(proxyAddress);
                    // Explicit proxy credentials are attached only when a proxy user ID is stored.
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(proxyUID, proxyPwd);
                        if (proxyDomain.Length > 0)
                        {
                            networkCredential.Domain = proxyDomain;
                        }
                        wbP.Credentials = networkCredential;
                    }
                    webClient.Proxy = wbP;
                }
                else if (isUseProxy == "A")
                {
                    RegistryKey ieKey;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    // Reads the current user's system proxy settings from the Windows Internet
                    // Settings key.
                    ieKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        // ProxyEnable is a DWORD. If it is missing, unboxing null to Int32 throws
                        // and the catch selects a direct connection.
                        proxyEnable = (Int32)ieKey.GetValue("ProxyEnable");
                        proxyServer = (string)ieKey.GetValue("ProxyServer");

                        // ProxyServer holds either one host:port or a per-scheme list. The loop
                        // keeps only the http= entry, so
                        // "http=proxyhost:8080;https=proxyhost:8443" becomes "proxyhost:8080", and
                        // a single value without http= is used as it stands.
                        string[] proxyArray = proxyServer.Split(';');
                        for (int i = 0; i < proxyArray.Length; i++)
                        {
                            if (proxyArray[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyArray[i].Substring(proxyArray[i].IndexOf("http=") + 5);
                            }
                        }
                    }
                    catch
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    ieKey.Close();
                    //Check if internet explorer is using proxy
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;

                        //USE IE proxy setting
                        WebProxy wbP = new WebProxy(proxyServer);
                        // The proxy authenticates with the logged-on user's default network
                        // credentials.
                        wbP.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                        webClient.Proxy = wbP;
                    }
                    else
                        webClient.Proxy = null;
                }
                else
                {
                    // Any other UseProxy value, including a missing one (null) or "N", connects
                    // directly.
                    webClient.Proxy = null;
                }

                string fileIDString = "";
                // Both "" and "system.new" mean no server file ID, so fi= is left out.
                if (fileID != "" && fileID != "system.new") fileIDString = "&fi=" + fileID;
                string transactionString = "";
                if (transactionID != "") transactionString = "&tx=" + transactionID;
                // bk=1 marks a backup upload.
                string isBackupString = (isBackup == true ? "&bk=1" : "");
                string initIsRename = "";
                if (isLostFile == true)
                {
                    debugLog("INFO", "L files:" + fileID);
                    initIsRename = "&ir=1";
                }

                // The shared cookie header from AAA.apiInfo authenticates the init and finish
                // calls.
                webClient.Headers.Add("Cookie", AAA.apiInfo.cookieheader);
                // GET to initbinaryupload. fs is the current byte size of filePath, na and at are
                // URI-escaped, and pa, sg and the optional fi, bk, tx and ir parts are appended
                // raw.
                response = webClient.DownloadString(AAA.apiInfo.webRelayURL + "/webrelay/initbinaryupload/?tk=" + AAA.apiInfo.tokenString + "&na=" + System.Uri.EscapeDataString(base64FileName) + "&at=" + System.Uri.EscapeDataString(attributeString) + "&fs=" + Convert.ToString(getFileSize(filePath)) + "&pa=" + parentFolderID + "&sg=" + key + fileIDString + isBackupString + transactionString + initIsRename);

                // A reply that is not XML throws here and ends in the outer catch.
                xml.LoadXml(response);
                //file exist on server, retrieve FileID on server
                if (response.IndexOf("<status>214</status>") != -1)
                {
                    // If the lookup returns "" or system.new, fileIDString keeps its earlier value
                    // and the retry is sent with the same fi as the first init. After a network
                    // failure (NETWORK_ERROR) fileID keeps its earlier value too.
                    string currentFileID = getCurrentFileID(parentFolderID, fileName);
                    if (currentFileID != "NETWORK_ERROR") fileID = currentFileID;

                    //Overwrite case re-init.
                    if (fileID != "" && fileID != "system.new") fileIDString = "&fi=" + fileID;
                    // Identical to the first init except for fileIDString, which now carries the
                    // file ID found on the server.
                    response = webClient.DownloadString(AAA.apiInfo.webRelayURL + "/webrelay/initbinaryupload/?tk=" + AAA.apiInfo.tokenString + "&na=" + System.Uri.EscapeDataString(base64FileName) + "&at=" + System.Uri.EscapeDataString(attributeString) + "&fs=" + Convert.ToString(getFileSize(filePath)) + "&pa=" + parentFolderID + "&sg=" + key + fileIDString + isBackupString + transactionString + initIsRename);

                    xml.LoadXml(response);
                }

                // Success is detected by the substring "<status>0</status>", so any other reply is
                // a failure, including a second 214.
                if (response.IndexOf("<status>0</status>") == -1)
                {
                    // On failure the stored transaction for this path and hash is deleted, so a
                    // later attempt does not resend this tx. Progress is cleared and the raw
                    // server reply is handed back.
                    debugLog("ERROR", "init error:" + response);
                    //reset transaction ID
                    setTransID(originalFilePath, key, "");
                    webClient = null;

                    //Clear percentage value
                    setPercentage("");
	                returnResponseXML = response;
                    return;
                }
                else
                {
                    debugLog("INFO", "init ok");
                }
                // Every field below is read from the first initbinaryupload element of the reply.
                xRoot = xml.SelectNodes("initbinaryupload");

                //Get File Id
                try
                {
                    // A missing fileid element makes Item(0) return null. The resulting
                    // NullReferenceException is caught and the file ID becomes "".
                    fileid = xRoot.Item(0).SelectNodes("fileid").Item(0).InnerText;
                }
                catch
                {
                    fileid = "";
                }
                //if there is fileid, no need to call resume, directly finish it.
                if (fileid != "")
                {
                    // A non-empty fileid in the init reply means no bytes need sending. A finish
                    // document with status 0 is built so callers handle it like a normal finish,
                    // and the stored transaction ID is kept.
                    debugLog("INFO", "file dedup");
                    response = "<finishbinaryupload><status>0</status><fileid>" + fileid + "</fileid></finishbinaryupload>";
                    webClient = null;
                    //Clear percentage value
                    setPercentage("");
					returnResponseXML = response;
                    return;
                }

                //Get offset
                try
                {
                    // Offset is the number of bytes the server already holds for this transaction;
                    // a missing element means start at 0.
                    offset = Convert.ToInt64(xRoot.Item(0).SelectNodes("offset").Item(0).InnerText);
                }
                catch
                {
                    offset = 0;
                }

                //retrieve transaction ID from xml
                transactionID = xRoot.Item(0).SelectNodes("transid").Item(0).InnerText;
                //retrieve checksum from xml
                if (fileID != "" && fileID != "system.new")
                {
                    // The server's latest checksum is read only for an existing file and is sent
                    // back as lsg= on finish.
                    try
                    {
                        latestchecksum = xRoot.Item(0).SelectNodes("latestchecksum").Item(0).InnerText;
                    }
                    catch
                    {
                        latestchecksum = "";
                    }
                }
                //Store transaction ID into HK
                setTransID(originalFilePath, key, transactionID);

                // The transaction ID is stored before any bytes are sent, so an interrupted resume
                // leaves it for getTransID on the next run.
                debugLog("INFO", "set transaction ok");

                //Call Resume if offset == 0 or file length > offset
                long fileSize = getFileSize(filePath);
                // Bytes are sent when offset is 0 or short of the file size. For a 5000-byte file,
                // offset 2048 sends the last 2952 bytes, while offset 5000 skips straight to
                // finish.
                if (offset == 0 || fileSize > offset)
                {
                    response = UploadBinaryFile(filePath, AAA.apiInfo.webRelayURL + "/webrelay/resumebinaryupload/?tk=" + AAA.apiInfo.tokenString + "&tx=" + transactionID, offset, fileSize);
                    // null means originalFilePath vanished mid-upload. It is reported as status
                    // 999, and the stored transaction ID is kept.
                    if (response == null)
                    {
                        webClient = null;
                        setPercentage("");
                        returnResponseXML = "<status>999</status>";
                        return;//For pausing or stop case
                    }
                    // An empty string from UploadBinaryFile (write or network failure) also lands
                    // here and becomes status 999 with the transaction ID kept for a later resume.
                    if (response.IndexOf("<status>0</status>") == -1)
                    {
                        debugLog("ERROR", "resumebinaryupload error:" + response);
                        webClient = null;

                        //Clear percentage value
                        setPercentage("");
                        returnResponseXML = "<status>999</status>";

                        return;
                    }
                }

                debugLog("INFO", "resume ok");

                string changeSequence = "";
                // The server's checksum is sent back only when overwriting an existing file ID.
                if (fileID != "" && fileID != "system.new")
                {
                    changeSequence = "&lsg=" + latestchecksum;
                }
                // Headers are reset to just the cookie before the finish call.
                webClient.Headers.Clear();
                webClient.Headers.Add("Cookie", AAA.apiInfo.cookieheader);
                // finishbinaryupload commits the transaction identified by tx.
                response = webClient.DownloadString(AAA.apiInfo.webRelayURL + "/webrelay/finishbinaryupload/?tk=" + AAA.apiInfo.tokenString + "&tx=" + transactionID + changeSequence);
                // Only a successful finish deletes the stored transaction. A failed finish keeps
                // it and returns the server reply to the caller.
                if (response.IndexOf("<status>0</status>") != -1)
                {
                    debugLog("INFO", "finish ok");
                    setTransID(originalFilePath, key, "");
                }
                else
                {
                    debugLog("ERROR", "finish error:" + response);
                }
                webClient = null;
                returnResponseXML = response;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing file or bad XML, is logged. The indexing flag
                // and progress are reset, returnResponseXML is left as it was, and the stored
                // transaction ID stays in place.
                debugLog("ERROR", "UploadAFile Error!" + ex.Message + "\n" + ex.StackTrace);
                // This branch only adds a log line; control continues to the same cleanup.
                if (ex.Source == "System")
                {
                    debugLog("ERROR", "Source is System, application exit!");
                }
                // Setting the flag may itself be what failed; a second failure stays in this catch.
                try { updateIndexingStatus("0"); } catch { }
                //Clear percentage value
                setPercentage("");
                webClient = null;
                return;
            }

        }

        /// <summary>
        /// Get the current fileid if neccesary
        /// </summary>
        /// <param name="currentFolderID"></param>
        /// <param name="currentFileName"></param>
        /// <returns></returns>
        public string getCurrentFileID(string currentFolderID, string currentFileName) {
            // Returns the file's server ID, "" when there is no token, the token was rejected,
            // nothing matched or the reply was malformed, and "NETWORK_ERROR" when postData
            // reported status 999.
            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString)) return "";
            
            string postString = "";
            string result, fileID;            
            // postString is always empty at this point, so scrip is always sent as "system.new".
            if (postString == "") postString = "system.new";
            XmlDocument xml = new System.Xml.XmlDocument();

            // Searches the given parent folder for a system.file whose name, passed through
            // SimpleBase64.Encode, matches currentFileName.
            postString = "<propfind><token>" + AAA.apiInfo.tokenString + "</token><scrip>" + postString + "</scrip><userid>" + userID + "</userid><parent>" + currentFolderID + "</parent><find>" + SimpleBase64.Encode(currentFileName) + "</find><type>system.file</type></propfind>";
            result = postData(AAA.apiInfo.infoRelayURL + "/find/propfind/", postString);
            // Status 2 clears the shared token, so later calls here and downloadFile return early
            // until the token is set again.
            if (result.IndexOf("<status>2</status>") != -1)
            {
                // Token is failed
                AAA.apiInfo.tokenString = "";
                xml = null;
                return "";
            }
            else if (result.IndexOf("<status>999</status>") != -1)
            {
                xml = null;
                return "NETWORK_ERROR";
            }
            else if (result.IndexOf("<status>0</status>") == -1)
            {
                xml = null;
                return "";
            }

            try
            {
                xml.LoadXml(result);
                XmlNodeList xRoot = xml.SelectNodes("propfind");
                postString = xRoot.Item(0).SelectNodes("scrip").Item(0).InnerText;
                string type = xRoot.Item(0).SelectNodes("type").Item(0).InnerText;
                // A missing scrip, type or id element throws and ends in the catch, which returns
                // "".
                fileID = xRoot.Item(0).SelectNodes("id").Item(0).InnerText;

                return fileID;
            }
            catch
            {
                debugLog("ERROR", "getCurrentFileID: Invalid XML.");
                return "";
            }
        }

        /// <summary>
        /// Update indexing file status flag.
        /// </summary>
        private void updateIndexingStatus(string status) {
            // The Indexing flag is always written under OnProcessingUploadFile. A backup also
            // writes it under OnProcessingBackupFile, and a non-backup file also writes it under
            // OnProcessingMySyncFolderFile when its original path lies inside the sync folder.
            updateOnProcessingFileValue("OnProcessingUploadFile", "Indexing", status);
            string displayPath = fileName;
            if (displayPath.Length > 30)
            {
                displayPath = displayPath.Substring(0, 30) + "...";
            }

            if (isBackup == true)
            {
                updateOnProcessingFileValue("OnProcessingBackupFile", "Indexing", status);
            }
            else
            {
                // The sync-folder prefix match is case-insensitive.
                if ((originalFilePath.ToLower()).StartsWith(mainSyncFolderPath.ToLower()))
                {
                    updateOnProcessingFileValue("OnProcessingMySyncFolderFile", "Indexing", status);
                } 
            }
        }

        /// <summary>
        /// post data to rUrl and return the response.
        /// </summary>
        /// <param name="rUrl"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public string postData(string rUrl, string dataStr)
        {
            // The response text accumulates here. It is returned as "" only if the server sends an
            // empty body.
            string response = "";
            DateTime start, end;

            try
            {
                HttpWebRequest httpReq;

                httpReq = (HttpWebRequest)HttpWebRequest.Create(rUrl);
                // A non-empty body selects POST; otherwise GET is chosen.
                if (dataStr.Length > 0)
                {
                    httpReq.Method = "POST";
                }
                else
                {
                    httpReq.Method = "GET";
                }

                int throttle = 0;
                string isUseProxy = "";
                string proxyUID = "";
                string proxyPwd = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                RegistryKey mAddInKey;
                mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                // Every URL except browse, getallchangeseq and propfind stamps SystemTrayStatus
                // with the current local time. The format is year/month/day hour:minute:second
                // without zero padding, so 09:05:03 is written as "9:5:3".
                if (rUrl.IndexOf("/browse") < 0 && rUrl.IndexOf("/getallchangeseq") < 0 && rUrl.IndexOf("/propfind") < 0)
                    mAddInKey.SetValue("SystemTrayStatus", DateTime.Now.Year+ "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);

                try
                {
                    throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                    isUseProxy = (string)mAddInKey.GetValue("UseProxy");
                    proxyUID = (string)mAddInKey.GetValue("ProxyUID");
                    proxyPwd = (string)mAddInKey.GetValue("ProxyPassword");
                    proxyUrl = (string)mAddInKey.GetValue("ProxyUrl");
                    proxyPort = (string)mAddInKey.GetValue("ProxyPort");
                }
                catch (Exception ex)
                {
                    throttle = 0;
                    isUseProxy = "A";
                    proxyUID = "";
                    proxyPwd = "";
                    proxyUrl = "";
                    proxyPort = "";
                    // The type "Error" goes to log.Error because debugLog treats every type except
                    // "INFO" as an error.
                    debugLog("Error", "postData: Read proxy setting failed.");
                }
                mAddInKey.Close();
                mAddInKey = null;

                //Get Proxy Setting
                if (isUseProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    string proxyAddress = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wbP = new WebProxy(proxyAddress);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(proxyUID, proxyPwd);
                        if (proxyDomain.Length > 0)
                        {
                            networkCredential.Domain = proxyDomain;
                        }
                        wbP.Credentials = networkCredential;
                    }
                    httpReq.Proxy = wbP;                    
                }
                else if (isUseProxy == "A")
                {
                    RegistryKey ieKey;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    ieKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        proxyEnable = (Int32)ieKey.GetValue("ProxyEnable");
                        proxyServer = (string)ieKey.GetValue("ProxyServer");

                        string[] proxyArray = proxyServer.Split(';');
                        for (int i = 0; i < proxyArray.Length; i++)
                        {
                            if (proxyArray[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyArray[i].Substring(proxyArray[i].IndexOf("http=") + 5);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    ieKey.Close();
                    //Check if internet explorer is using proxy
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;

                        //USE IE proxy setting
                        WebProxy wbP = new WebProxy(proxyServer);
                        wbP.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                        httpReq.Proxy = wbP;
                    }
                    else
                        httpReq.Proxy = null;
                }
                else
                {
                    httpReq.Proxy = null;
                }

                httpReq.Headers.Add("Cookie", AAA.apiInfo.cookieheader);

                // ContentLength is the UTF-8 byte count, not the character count; a
                // three-character CJK string takes 9 bytes.
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] byteArray = encoding.GetBytes(dataStr);

                httpReq.ContentLength = byteArray.Length;

                start = DateTime.Now;

                    Stream requestStream = httpReq.GetRequestStream();

                    // With a throttle the body goes out in 1024-byte slices with a sleep of
                    // 1000/throttle ms after each. A throttle of 4 sleeps 250 ms per slice, about
                    // 4 KB/s, and integer division makes any throttle above 1000 sleep 0 ms.
                    if (throttle > 0)
                    {
                        for (int index = 0; index < byteArray.Length; index += 1024)
                        {
                            // The last slice is shorter when the body length is not a multiple of
                            // 1024.
                            if ((byteArray.Length - index) < 1024)
                                requestStream.Write(byteArray, index, (byteArray.Length - index));
                            else
                                requestStream.Write(byteArray, index, 1024);

                            Thread.Sleep(1000 / throttle);
                        }
                    }
                    else
                    {
                        requestStream.Write(byteArray, 0, byteArray.Length);
                    }
                    requestStream.Close();

                    // Get Response & error checking.
                    WebResponse webResponse = httpReq.GetResponse();
                    // The reply is decoded as UTF-8 and read 256 characters at a time until Read
                    // returns 0.
                    StreamReader responseReader = new StreamReader(webResponse.GetResponseStream(), encoding);
                    char[] buffRead = new char[256 + 1];
                    int responseCount = responseReader.Read(buffRead, 0, 256);
                    string responseStr;
                    while (responseCount > 0)
                    {
                        responseStr = new String(buffRead, 0, responseCount);
                        response += responseStr;
                        responseCount = responseReader.Read(buffRead, 0, 256);
                        responseStr = null;
                    }
                    webResponse.Close();
                    end = DateTime.Now;
                    // The lastAction fields in AAA.apiInfo change only after a successful
                    // exchange: epoch seconds at completion, elapsed milliseconds, URL and request
                    // length.
                    AAA.apiInfo.lastActionTime = Convert.ToInt64((end - unix_start_time).TotalSeconds);
                    AAA.apiInfo.lastActionDelta = (long)(end - start).TotalMilliseconds;
                    AAA.apiInfo.lastActionCommand = rUrl;
                    // The length recorded here is the character count of dataStr, not its byte
                    // count.
                    AAA.apiInfo.lastActionLength = dataStr.Length;
                    
                    encoding = null;
                    responseReader.Close();
                    responseReader = null;
                    buffRead = null;

                return response;
            }
            catch (WebException ex)
            {
                debugLog("ERROR", "postData WebException error, url = " + rUrl + ", error message = " + ex.Message + ", stack trace = " + ex.StackTrace);
                // Every failure, including HTTP error statuses that GetResponse raises as
                // WebException, is collapsed into "<status>999</status>", which callers read as a
                // network error.
                return "<status>999</status>";
            }
            catch (Exception ex)
            {
                debugLog("ERROR", "postData Exception error, url = " + rUrl + ", error message = " + ex.Message + ", stack trace = " + ex.StackTrace);
                return "<status>999</status>";
            }
        }

        /// <summary>
        /// Calculate file size from path string.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>file size by byte</returns>
        private long getFileSize(string path)
        {
            // FileInfo.Length throws FileNotFoundException for a missing file. Every caller runs
            // inside a try, so the exception ends in that caller's catch.
            return new FileInfo(path).Length;
        }

        /// <summary>
        /// Update on processing file value.
        /// </summary>
        /// <param name="key">OnProcessingUploadFile/OnProcessingBackupFile/OnProcessingMySyncFolderFile</param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void updateOnProcessingFileValue(string key, string name, string value) {
            // Writes under the current user's File\<key> subkey, creating it if absent.
            RegistryKey mFileUseInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin\\" + userID + "\\File\\" + key);
            if (value == "")
                mFileUseInKey.SetValue(name, "");
            else
                mFileUseInKey.SetValue(name, value);
            mFileUseInKey.Close();
            mFileUseInKey = null;
        }

        /// <summary>
        /// Reads the TransID value under UploadTransaction\&lt;mangled path + hash&gt; and returns
        /// "" when the parent key, the subkey or the value is absent. OpenSubKey is used, so a
        /// lookup never creates keys.
        /// </summary>
        private string getTransID(string filePath,string hashValue)
        {
            string transactionID = "";
            // Backslash separates registry subkeys, so each one becomes "_": "C:\docs\a.txt"
            // becomes "C:_docs_a.txt". Truncation to 100 characters happens before the hash is
            // appended, so two long paths sharing their first 100 characters and the same content
            // share one entry.
            filePath = filePath.Replace(@"\", "_");
            //Limit it to 100 char
            if (filePath.Length > 100) filePath = filePath.Substring(0, 100);

            RegistryKey useKey = null;
            RegistryKey transactionKey = null;

            useKey = Registry.CurrentUser.OpenSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin\\" + userID + "\\UploadTransaction\\");
            if (useKey == null) return "";
            // The subkey name is the mangled path followed directly by the 128-character hash.
            transactionKey = useKey.OpenSubKey(filePath+hashValue);
            useKey.Close();
            if (transactionKey == null) return "";

            transactionID = (string)transactionKey.GetValue("TransID");
            if (transactionID == null) return "";
            else
            {
                useKey.Close();
                transactionKey.Close();
                useKey = null;
                transactionKey = null;
                return transactionID;
            }
        }

        /// <summary>
        /// An empty transactionID deletes the whole subkey for this path and hash; any other value
        /// creates the subkey and stores TransID. Every failure is swallowed by the empty catch,
        /// including deleting a subkey that does not exist, which DeleteSubKeyTree reports by
        /// throwing.
        /// </summary>
        private void setTransID(string filePath, string hashValue,string transactionID)
        {
            try
            {
                filePath = filePath.Replace(@"\", "_");
                //Limit it to 100 char
                if (filePath.Length > 100) filePath = filePath.Substring(0, 100);
                RegistryKey useKey = null;
                RegistryKey transactionKey = null;
                if (transactionID == "")
                {
                    useKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin\\" + userID + "\\UploadTransaction");
                    useKey.DeleteSubKeyTree(filePath+hashValue);
                    return;
                }
                useKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin\\" + userID + "\\UploadTransaction\\");
                transactionKey = useKey.CreateSubKey(filePath+hashValue);
                transactionKey.SetValue("TransID", transactionID);
                // Time is written only on the first store, so it keeps the moment the transaction
                // began even after later updates; the DateTime is saved as its string form.
                if ((string)transactionKey.GetValue("Time") == null) transactionKey.SetValue("Time", DateTime.Now);
                transactionKey.Close();
                useKey.Close();
                transactionKey = null;
                useKey = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Upload binary file to web server, starting at offset.
        /// </summary>
        /// <returns>return the server response, "" on failure, null when the original file is gone</returns>
        public string UploadBinaryFile(string uploadfile, string url, long offset, long fileSize)
        {
            // Declared outside the try so both catch blocks can close it.
            FileStream fileStream = null;

            try
            {
                DateTime start, end;
                Uri URI = new Uri(url);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URI);

                //Added Cookies for SSo login
                req.Headers.Add("Cookie", AAA.apiInfo.cookieheader);
                // The body is the raw file bytes from the offset onward, not multipart form data.
                req.Method = "POST";
                // No timeout, so a long body is never cut off by the request timeout.
                req.Timeout = Timeout.Infinite;

                int throttle = 0;
                string isUseProxy = "";
                string proxyUID = "";
                string proxyPwd = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                RegistryKey mAddInKey;
                // This settings key stays open through the send loop, which rereads
                // UploadSpeedInKbps from it.
                mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                try
                {
                    throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                    isUseProxy = (string)mAddInKey.GetValue("UseProxy");
                    proxyUID = (string)mAddInKey.GetValue("ProxyUID");
                    proxyPwd = (string)mAddInKey.GetValue("ProxyPassword");
                    proxyUrl = (string)mAddInKey.GetValue("ProxyUrl");
                    proxyPort = (string)mAddInKey.GetValue("ProxyPort");
                }
                catch
                {
                    throttle = 0;
                    isUseProxy = "A";
                    proxyUID = "";
                    proxyPwd = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                //Get Proxy Setting
                if (isUseProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    string proxyAddress = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wbP = new WebProxy(proxyAddress);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(proxyUID, proxyPwd);
                        if (proxyDomain.Length > 0)
                        {
                            networkCredential.Domain = proxyDomain;
                        }
                        wbP.Credentials = networkCredential;
                    }
                    
                    req.Proxy = wbP;
                }
                else if (isUseProxy == "A")
                {
                    RegistryKey ieKey;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    ieKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        proxyEnable = (Int32)ieKey.GetValue("ProxyEnable");
                        proxyServer = (string)ieKey.GetValue("ProxyServer");

                        string[] proxyArray = proxyServer.Split(';');
                        for (int i = 0; i < proxyArray.Length; i++)
                        {
                            if (proxyArray[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyArray[i].Substring(proxyArray[i].IndexOf("http=") + 5);
                            }
                        }

                    }
                    catch
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    ieKey.Close();
                    //Check if internet explorer is using proxy
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;

                        //USE IE proxy setting
                        WebProxy wbP = new WebProxy(proxyServer);
                        wbP.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                        req.Proxy = wbP;
                    }
                    else
                        req.Proxy = null;
                }
                else
                {
                    req.Proxy = null;
                }

                // Get files length for progress purpose
                fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The stream's own length is used for ContentLength and progress, while the
                // caller's fileSize is compared only at the end.
                long fileLen = fileStream.Length;

                // ContentLength is the remaining byte count, so a 10000-byte file at offset 4096
                // declares 5904.
                req.ContentLength = fileLen - offset;
                // With write buffering off, bytes go to the network as they are written instead of
                // being held in memory. That requires ContentLength to be set before the request
                // stream is opened.
                req.AllowWriteStreamBuffering = false;
                
                // Open request stream by using Stream interface
                Stream strmWebrequest = req.GetRequestStream();
                // The buffer is at most 4096 bytes and shrinks for smaller files. An empty file
                // gives a zero-length buffer, so the read loop ends at once.
                byte[] buffer = new byte[(int)(Math.Min(4096, fileStream.Length))];  
                int bytesWebrequest = 0;
                int percentageValue = 0;
                int fileProcessed = 0;
                // totalSize counts the absolute position in the file, not just the bytes sent in
                // this session.
                long totalSize = offset;
                //handle for record processing file progress
                long lastProcessed = totalSize;
                // Reading starts where the server's copy ends.
                fileStream.Position = offset; //Keep stream to the position of offset bytes

                start = DateTime.Now;
                
                // Write file content
                while ((bytesWebrequest = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    totalSize += bytesWebrequest;
                    // After each 102400 bytes past the last check, the loop returns null if
                    // originalFilePath is gone and rereads the throttle, so a speed change applies
                    // while the upload runs.
                    if ((totalSize - lastProcessed) > 102400)
                    {
                        lastProcessed = totalSize;
                        //Check the original file is existed or not.
                        if (!File.Exists ( originalFilePath ) ) {
                            fileStream.Close();
                            mAddInKey.Close();
                            return null;
                        }
                        try
                        {
                            throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                        }
                        catch
                        {
                            throttle = 0;
                        }
                    }

                    if (throttle > 0)
                    {
                        // The sleep is 4096/throttle ms per read whatever its size; a throttle of
                        // 8 gives 512 ms per 4 KB, about 8 KB/s.
                        Thread.Sleep(4096 / throttle);
                    }

                    try
                    {
                        strmWebrequest.Write(buffer, 0, bytesWebrequest);

                        fileProcessed += bytesWebrequest;
                        // With full 4096-byte reads this fires every 20 writes (81920 bytes). A
                        // missing file here returns "" rather than null, and uploadAFile reports
                        // both as status 999.
                        if (fileProcessed >= bytesWebrequest * 20)
                        {
                            fileProcessed = 0;
                            if (!File.Exists(originalFilePath))
                            {
                                fileStream.Close();
                                return "";
                            }
                        }
                    }
                    catch
                    {
                        fileStream.Close();
                        //Stop Upload, allow recovery at next time
                        return "";
                    }

                    // The percentage is the absolute position over the file length. Reading the
                    // first 4096 bytes after offset 4096 of a 10000-byte file gives 8192*100/10000
                    // = 81.
                    percentageValue = Convert.ToInt32((totalSize * 100) / fileStream.Length);
                    setPercentage(Convert.ToString(percentageValue));
                }

                setPercentage("");

                // fileSize was measured by the caller before the send. If the file grew or shrank
                // since then, "" is returned without reading the server reply, which leaves the
                // transaction for a later attempt.
                if (totalSize != fileSize)
                {
                    fileStream.Close();
                    return "";
                }

                // The server reply is requested only after the whole body has been written.
                WebResponse webResponse = req.GetResponse();
                Stream responseStream = webResponse.GetResponseStream();

                StreamReader reader = new StreamReader(responseStream);

                end = DateTime.Now;

                AAA.apiInfo.lastActionTime = Convert.ToInt64((end - unix_start_time).TotalSeconds);
                AAA.apiInfo.lastActionDelta = (long)(end - start).TotalMilliseconds;
                AAA.apiInfo.lastActionCommand = url;
                // The length recorded is the bytes sent in this session only.
                AAA.apiInfo.lastActionLength = totalSize - offset;

                percentageValue = 100;

                fileStream.Close();
                mAddInKey.Close();
                mAddInKey = null;

                string reply = reader.ReadToEnd();
                webResponse.Close();
                return reply;

            }
            catch (WebException ex)
            {
                // Both catch blocks return "", which uploadAFile treats as a failed resume; only
                // the general branch also sets progressValue.
                debugLog("ERROR", "UploadBinaryFile Error!" + ex.Message);
                if (fileStream != null) fileStream.Close();
                return "";
            }
            catch (Exception ex)
            {
                debugLog("ERROR", "UploadBinaryFile Error!" + ex.Message);
                if (fileStream != null) fileStream.Close();
                progressValue = 100;
                return "";
            }

        }

        /// <summary>
        /// Update upload percentage value.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private void setPercentage(string msg) {
            // The value is stored as a string on the shared settings key; "" clears the progress
            // display.
            RegistryKey mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
            mAddInKey.SetValue("Percentage", msg);
            mAddInKey.Close();
            mAddInKey = null;
        }

        /// <summary>
        /// Upload bin file to web server with specified attributes.
        /// </summary>
        /// <param name="uploadfile"></param>
        /// <param name="url"></param>
        /// <param name="fileFormName"></param>
        /// <param name="contenttype"></param>
        /// <param name="querystring"></param>
        /// <param name="cookies"></param>
        /// <returns></returns>
        public string UploadFileEx(string uploadfile, string url,
           string fileFormName, string contenttype,
           System.Collections.Specialized.NameValueCollection querystring,
           System.Net.CookieContainer cookies)
        {
            // Sends the file as one multipart/form-data POST. The optional querystring pairs
            // become form fields ahead of the file part, and cookies come from the given
            // container, not the shared cookie header. The reply text is returned, and null means
            // either a failure or a vanished original file.
            try
            {
                // Empty or null arguments fall back to the field name "file" and the type
                // application/octet-stream.
                if ((fileFormName == null) || (fileFormName.Length == 0))
                {
                    fileFormName = "file";
                }

                if ((contenttype == null) || (contenttype.Length == 0))
                {
                    contenttype = "application/octet-stream";
                }

                string postdata = "?";

                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        postdata = postdata + key + "=" + querystring.Get(key) + "&";
                    }
                }

                Uri URI = new Uri(url);

                // The boundary comes from the current tick count in hex, so it changes between
                // calls.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URI);
                req.CookieContainer = cookies;
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.Method = "POST";
                req.Timeout = Timeout.Infinite;

                int throttle = 0;
                string isUseProxy = "";
                string proxyUID = "";
                string proxyPwd = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                RegistryKey mAddInKey;
                mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                try
                {
                    throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                    isUseProxy = (string)mAddInKey.GetValue("UseProxy");
                    proxyUID = (string)mAddInKey.GetValue("ProxyUID");
                    proxyPwd = (string)mAddInKey.GetValue("ProxyPassword");
                    proxyUrl = (string)mAddInKey.GetValue("ProxyUrl");
                    proxyPort = (string)mAddInKey.GetValue("ProxyPort");
                }
                catch
                {
                    throttle = 0;
                    isUseProxy = "A";
                    proxyUID = "";
                    proxyPwd = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                //Get Proxy Setting
                if (isUseProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    string proxyAddress = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wbP = new WebProxy(proxyAddress);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(proxyUID, proxyPwd);
                        if (proxyDomain.Length > 0)
                        {
                            networkCredential.Domain = proxyDomain;
                        }
                        wbP.Credentials = networkCredential;
                    }
                    req.Proxy = wbP;
                }
                else if (isUseProxy == "A")
                {
                    RegistryKey ieKey;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    ieKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        proxyEnable = (Int32)ieKey.GetValue("ProxyEnable");
                        proxyServer = (string)ieKey.GetValue("ProxyServer");

                        string[] proxyArray = proxyServer.Split(';');
                        for (int i = 0; i < proxyArray.Length; i++)
                        {
                            if (proxyArray[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyArray[i].Substring(proxyArray[i].IndexOf("http=") + 5);
                            }
                        }

                    }
                    catch
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    ieKey.Close();
                    //Check if internet explorer is using proxy
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;

                        //USE IE proxy setting
                        WebProxy wbP = new WebProxy(proxyServer);
                        wbP.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                        req.Proxy = wbP;
                    }
                    else
                        req.Proxy = null;
                }
                else
                {
                    req.Proxy = null;
                }


                // Build up the post message header
                StringBuilder sb = new StringBuilder();

                // Each pair becomes its own part: boundary line, Content-Disposition with the key,
                // a blank line, then the value.
                if (querystring != null)
                {
                    foreach (string key in querystring.Keys)
                    {
                        sb.Append("--");
                        sb.Append(boundary);
                        sb.Append("\r\n");
                        sb.Append("Content-Disposition: form-data; name=\"");
                        sb.Append(key);
                        sb.Append("\"");
                        sb.Append("\r\n\r\n");
                        sb.Append(querystring.Get(key));
                        sb.Append("\r\n");
                    }
                }

                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                // The filename sent is the fileName field, not the name in the uploadfile path.
                sb.Append(fileName);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string header = sb.ToString();
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);

                // The ASCII trailer closes the file part after its bytes.
                byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                // Opened without a FileShare argument, which defaults to read sharing, so other
                // writers are blocked while the upload runs.
                FileStream fileStream = new FileStream(uploadfile,
                                        FileMode.Open, FileAccess.Read);
                // ContentLength must equal the exact bytes written: for example a 180-byte header,
                // a 5000-byte file and a 46-byte trailer give 5226.
                long length = headerbytes.Length + fileStream.Length + trailer.Length;
                req.ContentLength = length;

                Stream requestStream = req.GetRequestStream();

                // Write out our post header
                requestStream.Write(headerbytes, 0, headerbytes.Length);

                // Write out the file contents
                byte[] buffer = new Byte[Math.Min(4096, (int)fileStream.Length)];
                int bytesRead = 0;
                //Progress Bar Percentage
                int percentageValue = 0;
                int lastProcessed = 0;
                long totalSize = 0;

                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    totalSize += bytesRead;
                    // After each 102400 bytes the loop checks originalFilePath and returns null if
                    // it is gone.
                    if ((totalSize - lastProcessed) > 102400)
                    {
                        lastProcessed = Convert.ToInt32(totalSize);
                        //Check the original file is existed or not.
                        if (!File.Exists(originalFilePath))
                        {
                            fileStream.Close();
                            mAddInKey.Close();
                            return null;
                        }
                    }

                    requestStream.Write(buffer, 0, bytesRead);

                    percentageValue = Convert.ToInt32((totalSize * 100) / fileStream.Length);
                    // Each chunk writes SystemTrayStatus and the running ProcessedSize to the
                    // registry. Non-backup uploads always go to the sync-folder key here, without
                    // the path check that updateIndexingStatus applies.
                    mAddInKey.SetValue("SystemTrayStatus", DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second);

                    //索引上傳檔案狀態
                    updateOnProcessingFileValue("OnProcessingUploadFile", "ProcessedSize", totalSize.ToString());
                    if (isBackup == true)
                    {
                        updateOnProcessingFileValue("OnProcessingBackupFile", "ProcessedSize", totalSize.ToString());
                    }
                    else
                    {
                        updateOnProcessingFileValue("OnProcessingMySyncFolderFile", "ProcessedSize", totalSize.ToString());
                    }
                }

                // The trailer is written after the last file chunk, and closing the stream
                // completes the request body.
                requestStream.Write(trailer, 0, trailer.Length);
                requestStream.Close();

                // Execute the response and check for errors.
                WebResponse response = req.GetResponse();
                Stream s = response.GetResponseStream();
                StreamReader sr = new StreamReader(s);

                percentageValue = 100;

                // The file and settings key are closed before the reply is read.
                fileStream.Close();
                mAddInKey.Close();
                mAddInKey = null;

                string reply = sr.ReadToEnd();
                response.Close();
                return reply;
            }
            catch
            {
                //设置百分比为100
                progressValue = 100;
                return null;
            }
        }

        /// <summary>
        /// Logging.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="strLog"></param>
        private void debugLog(string type, string strLog)
        {
            // Only the exact string "INFO" logs at Info level; every other type, including
            // "Error", logs at Error.
            if (type == "INFO") log.Info(strLog);
            else log.Error(strLog);
        }

        /// <summary>
        ///  Download file from web server.
        /// </summary>
        public void downloadFile()
        {
            // Without a token nothing is requested, progress is cleared and returnResponseXML
            // keeps its previous value.
            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString))
            {
                setPercentage("");
                return;
            }

            if (etagString == "") etagString = "system.new";
            // With an empty transID and a zero offset, each download starts from byte 0 and
            // recreates the local file.
            string transID = "";
            long offset = 0;

            try
            {
                // The token is part of the URL path and the file ID follows fi=.
                long bytesDownloaded = downloadFileFromWeb(AAA.apiInfo.webRelayURL + "/webrelay/directdownload/" + AAA.apiInfo.tokenString + "/?fi=" + downloadFileID + transID, downloadPath, downloadPath, offset);
                // Both negative codes, -888 for web errors and -999 for others, become status 999.
                // A success leaves returnResponseXML untouched.
                if (bytesDownloaded < 0)
                {
                    debugLog("ERROR", "download file failed:" + bytesDownloaded);
                    returnResponseXML = "<status>999</status>";
                }
                else
                    debugLog("INFO", "download file ok!:" + downloadPath);
                setPercentage("");
            }
            catch
            {
                debugLog("ERROR", "downloadFile: Unexpected Error.");
                setPercentage("");
                return;
            }
        }

        /// <summary>
        /// Read data from specified remote url and output to local file.
        /// </summary>
        /// <param name="remoteFilename"></param>
        /// <param name="localFilename"></param>
        /// <param name="originalFilename"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public long downloadFileFromWeb(string remoteFilename, string localFilename, string originalFilename, long offset)
        {

            DateTime start, end;
			// Counting starts at the offset, so the returned value is the local file's total
			// length after an append.
			long bytesProcessed = offset;
			Stream remoteStream = null;
			Stream localStream = null;
			WebResponse response = null;

			try
			{
				HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(remoteFilename);

                // Cookie choice depends on the previous recorded call: after a directdownload the
                // full cookie header is sent, otherwise cookieshort. lastActionCommand must be
                // non-null here, or the exception ends in the general catch as -999.
                if (AAA.apiInfo.lastActionCommand.Contains("/webrelay/directdownload"))
                {
                    httpReq.Headers.Add("Cookie", AAA.apiInfo.cookieheader);
                }
                else
                {
                    httpReq.Headers.Add("Cookie", AAA.apiInfo.cookieshort);
                }
                int throttle = 0;
                string isUseProxy = "";
                string proxyUID = "";
                string proxyPwd = "";
                string proxyUrl = "";
                string proxyPort = "";
                string proxyDomain = "";
                RegistryKey mAddInKey;
                mAddInKey = Registry.CurrentUser.CreateSubKey("Software\\OBSAZA\\OmniStore\\OfficeAddin");
                try {
                    throttle = Convert.ToInt32((string)mAddInKey.GetValue("UploadSpeedInKbps"));
                    isUseProxy = (string)mAddInKey.GetValue("UseProxy");
                    proxyUID = (string)mAddInKey.GetValue("ProxyUID");
                    proxyPwd = (string)mAddInKey.GetValue("ProxyPassword");
                    proxyUrl = (string)mAddInKey.GetValue("ProxyUrl");
                    proxyPort = (string)mAddInKey.GetValue("ProxyPort");
                }
                catch (Exception ex) {
                    throttle = 0;
                    // Unlike the upload methods, a failed settings read here falls back to "N", a
                    // direct connection.
                    isUseProxy = "N";
                    proxyUID = "";
                    proxyPwd = "";
                    proxyUrl = "";
                    proxyPort = "";
                }

                //Get Proxy Setting
                if (isUseProxy == "Y")
                {
                    ServicePointManager.Expect100Continue = false;
                    string proxyAddress = "http://" + proxyUrl + ":" + proxyPort + "/";
                    WebProxy wbP = new WebProxy(proxyAddress);
                    if (proxyUID.Length > 0)
                    {
                        NetworkCredential networkCredential = new NetworkCredential(proxyUID, proxyPwd);
                        if (proxyDomain.Length > 0)
                        {
                            networkCredential.Domain = proxyDomain;
                        }
                        wbP.Credentials = networkCredential;
                    }
                    httpReq.Proxy = wbP;
                }
                else if (isUseProxy == "A")
                {
                    RegistryKey ieKey;
                    int proxyEnable = 0;
                    string proxyServer = "";
                    ieKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\");
                    try
                    {
                        proxyEnable = (Int32)ieKey.GetValue("ProxyEnable");
                        proxyServer = (string)ieKey.GetValue("ProxyServer");

                        string[] proxyArray = proxyServer.Split(';');
                        for (int i = 0; i < proxyArray.Length; i++)
                        {
                            if (proxyArray[i].IndexOf("http=") >= 0)
                            {
                                proxyServer = proxyArray[i].Substring(proxyArray[i].IndexOf("http=") + 5);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        proxyEnable = 0;
                        proxyServer = "";
                    }
                    ieKey.Close();
                    //Check if internet explorer is using proxy
                    if (proxyEnable == 1)
                    {
                        ServicePointManager.Expect100Continue = false;

                        //USE IE proxy setting
                        WebProxy wbP = new WebProxy(proxyServer);
                        wbP.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                        httpReq.Proxy = wbP;
                    }
                    else
                        httpReq.Proxy = null;
                }
                else
                {
                    httpReq.Proxy = null;
                }

				httpReq.UserAgent = "Mozilla 5.0";

                start = DateTime.Now;

				if (httpReq != null)
				{
					// An HTTP error status makes GetResponse throw a WebException, which returns
					// -888.
					response = httpReq.GetResponse();

					// ContentLength is -1 when the server sends no length, and progress then stays
					// at 0.
					long contentLength = response.ContentLength;

					if (response != null)
					{
						remoteStream = response.GetResponseStream();
						// Offset 0 creates or truncates the local file; any other offset appends
						// to it.
						if (offset == 0)
							localStream = File.Create(localFilename);
						else
						{
							//Append The Chunk
							localStream = new FileStream(localFilename, System.IO.FileMode.Append);
						}

						byte[] byteBuffer = new byte[1024];
						int bytesRead;

						// The final pass reads 0 bytes, writes nothing and only rewrites the
						// progress value.
						do
						{
							bytesRead = remoteStream.Read(byteBuffer, 0, byteBuffer.Length);
							localStream.Write(byteBuffer, 0, bytesRead);

							bytesProcessed += bytesRead;
                            int progress = 0;

                            // Progress counts the offset against this response's length. After
                            // 1024 of 2048 bytes at offset 0 it is 50, and with a non-zero offset
                            // it can pass 100.
                            if (contentLength > 0)
                                progress = Convert.ToInt32(((bytesProcessed * 100) / contentLength));
							// Progress is written to the registry after every 1 KB read.
							setPercentage(Convert.ToString(progress));

						} while (bytesRead > 0);

					}

					end = DateTime.Now;

					AAA.apiInfo.lastActionTime = Convert.ToInt64((end - unix_start_time).TotalSeconds);
					AAA.apiInfo.lastActionDelta = (long)(end - start).TotalMilliseconds;
					AAA.apiInfo.lastActionCommand = remoteFilename;
					// The recorded length is the absolute byte count, offset included.
					AAA.apiInfo.lastActionLength = bytesProcessed;
				}
				if (response != null)
					response.Close();
				if (remoteStream != null)
					remoteStream.Close();
				if (localStream != null)
					localStream.Close();

                mAddInKey.Close();
                mAddInKey = null;

				return bytesProcessed;

			}
			catch (WebException ex)
			{
                debugLog("ERROR", "downloadFileFromWeb web error, message = " + ex.Message + ", stack trace = " + ex.StackTrace);

                if (response != null)
					response.Close();
				if (remoteStream != null)
					remoteStream.Close();
				if (localStream != null)
					localStream.Close();

				// On a failure the streams are closed, but any partly written local file stays on
				// disk.
				return -888;
			}
			catch (Exception ex)
			{
                debugLog("ERROR", "downloadFileFromWeb error, message = " + ex.Message + ", stack trace = " + ex.StackTrace);

                if (response != null)
					response.Close();
				if (remoteStream != null)
					remoteStream.Close();
				if (localStream != null)
					localStream.Close();

				// Any non-web failure, including file errors, returns -999.
				return -999;
			}
        }
    }

}
