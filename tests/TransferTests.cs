/*
 * Moves files up and down through webUpload against the shared local server, signed in as bob.
 * xUnit makes a new instance per test. The constructor creates a temporary folder, makes it the
 * current folder and gets a token, and Dispose restores the old folder and deletes the new one.
 * Write puts random bytes in a file, and Upload sends it by a name relative to the current folder.
 * FileId reads the id from the reply, and Download fetches the bytes back.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CloudConnect.Utility;
using Microsoft.Win32;
using Xunit;

namespace CloudConnect.Tests
{
    [Collection("cloud")]
    public class TransferTests : IDisposable
    {
        private readonly CloudStandIn cloud;
        /// <summary>
        /// A new GUID per instance keeps each test's files apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "transfers-" + Guid.NewGuid().ToString("N"));
        private readonly string startFolder = Environment.CurrentDirectory;
        private readonly Random random = new Random();

        public TransferTests(CloudStandIn cloud)
        {
            this.cloud = cloud;
            // Mono's registry refuses '/' in key names, and the saved transaction is keyed by
            // originalFilePath: transfers are given names in the current folder.
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            AAA aaa = CloudStandIn.NewSession("bob", "Bob-Pass2");
            AAA.apiInfo.serviceGatewayURL = cloud.Gateway;
            // "0" means the token was granted; a failure here fails every test of the class.
            Assert.Equal("0", aaa.requestToken());
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = startFolder;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UploadThenDownloadGivesTheSameBytes()
        {
            byte[] content = Write("report.bin", 300000);
            webUpload upload = Upload("report.bin", "docs");
            // After a finished upload, the Percentage value under the add-in key is expected to be
            // empty.
            Assert.Equal("", Registry.CurrentUser.OpenSubKey(CloudStandIn.AddInKey).GetValue("Percentage"));
            Assert.Equal(content, Download(FileId(upload)));
        }

        [Fact]
        public void SameContentAgainGivesTheExistingFileWithoutSendingIt()
        {
            Write("same.txt", 5000);
            string first = FileId(Upload("same.txt", "docs"));
            // Counts the files in the server's store before the second upload, so an unchanged
            // count shows nothing new was stored.
            int stored = Directory.GetFiles(Path.Combine(cloud.State, "files")).Length;

            Assert.Equal(first, FileId(Upload("same.txt", "docs")));
            Assert.Equal(stored, Directory.GetFiles(Path.Combine(cloud.State, "files")).Length);
        }

        [Fact]
        public void ChangedContentUnderTheSameNameOverwritesThatFile()
        {
            Write("plan.txt", 4000);
            string first = FileId(Upload("plan.txt", "docs"));
            // New random bytes under the same name and folder must keep the file id and replace
            // the stored content.
            byte[] changed = Write("plan.txt", 6000);

            Assert.Equal(first, FileId(Upload("plan.txt", "docs")));
            Assert.Equal(changed, Download(first));
        }

        [Fact]
        public void CutOffUploadKeepsItsTransactionAndResumesToTheWholeFile()
        {
            byte[] content = Write("big.bin", 400000);
            // Pointing originalFilePath at a missing moved.bin must end with status 999 and leave
            // a saved transaction named after that path.
            webUpload cut = Upload("big.bin", "docs", "moved.bin");
            Assert.Equal("<status>999</status>", cut.returnResponseXML);
            RegistryKey saved = Registry.CurrentUser.OpenSubKey(CloudStandIn.AddInKey + @"\bob\UploadTransaction");
            Assert.Contains(saved.GetSubKeyNames(), name => name.StartsWith("moved.bin"));

            // With moved.bin now present and equal, the same call resumes, and after success the
            // saved transaction must be gone.
            File.Copy("big.bin", "moved.bin");
            webUpload resumed = Upload("big.bin", "docs", "moved.bin");
            Assert.Equal(content, Download(FileId(resumed)));
            Assert.DoesNotContain(Registry.CurrentUser.OpenSubKey(CloudStandIn.AddInKey + @"\bob\UploadTransaction").GetSubKeyNames(), name => name.StartsWith("moved.bin"));
        }

        [Fact]
        public void FileIdIsFoundByNameInItsFolder()
        {
            Write("notes.txt", 100);
            string id = FileId(Upload("notes.txt", "lookup"));
            webUpload lookup = new webUpload();
            // Lookup needs both the folder and the name to match; a missing name or another folder
            // gives empty text.
            Assert.Equal(id, lookup.getCurrentFileID("lookup", "notes.txt"));
            Assert.Equal("", lookup.getCurrentFileID("lookup", "missing.txt"));
            Assert.Equal("", lookup.getCurrentFileID("docs", "notes.txt"));
        }

        [Fact]
        public void MultipartUploadStoresTheFileInTheFolderItsFieldsName()
        {
            byte[] content = Write("scan.pdf", 20000);
            webUpload upload = new webUpload();
            upload.fileName = "scan.pdf";
            upload.originalFilePath = "scan.pdf";
            NameValueCollection fields = new NameValueCollection();
            fields.Add("tk", AAA.apiInfo.tokenString);
            fields.Add("pa", "inbox");
            // The multipart form carries the token in tk and the folder in pa, and the file is
            // then looked up by name in inbox.
            string id = FileId(upload.UploadFileEx("scan.pdf", AAA.apiInfo.fileRelayURL + "/upload/", "file", null, fields, null));

            Assert.Equal(id, upload.getCurrentFileID("inbox", "scan.pdf"));
            Assert.Equal(content, Download(id));
        }

        [Fact]
        public void DownloadOfAFileTheCloudDoesNotHoldFails()
        {
            webUpload download = new webUpload();
            download.downloadFileID = "missing";
            download.downloadPath = "missing.bin";
            download.downloadFile();
            // An unknown id is expected to end with status 999.
            Assert.Equal("<status>999</status>", download.returnResponseXML);
        }

        [Fact]
        public void WithoutAValidTokenNothingMoves()
        {
            Write("late.txt", 100);
            // "expired" is not a token the server issued, so the reply must carry status 2.
            AAA.apiInfo.tokenString = "expired";
            Assert.Contains("<status>2</status>", Upload("late.txt", "docs").returnResponseXML);

            // With an empty token, no download file may appear.
            AAA.apiInfo.tokenString = "";
            webUpload download = new webUpload();
            download.downloadFileID = "any";
            download.downloadPath = "nothing.bin";
            download.downloadFile();
            Assert.False(File.Exists("nothing.bin"));
        }

        /// <summary>
        /// Overwrites any file of that name and returns the bytes for comparison.
        /// </summary>
        private byte[] Write(string name, int size)
        {
            byte[] content = new byte[size];
            random.NextBytes(content);
            File.WriteAllBytes(name, content);
            return content;
        }

        /// <summary>
        /// filePath is absolute, while originalFilePath stays a bare name because it keys the saved
        /// transaction; originalName lets a test point it elsewhere.
        /// </summary>
        private static webUpload Upload(string name, string parent, string originalName = null)
        {
            webUpload upload = new webUpload();
            upload.userID = "bob";
            upload.fileName = name;
            upload.base64FileName = SimpleBase64.Encode(name);
            upload.parentFolderID = parent;
            upload.filePath = Path.GetFullPath(name);
            upload.originalFilePath = originalName ?? name;
            upload.uploadAFile();
            return upload;
        }

        private static byte[] Download(string fileId)
        {
            webUpload download = new webUpload();
            download.downloadFileID = fileId;
            // ReadAllBytes throws when the download left no file, which fails the test.
            download.downloadPath = "download-" + fileId;
            download.downloadFile();
            return File.ReadAllBytes(download.downloadPath);
        }

        private static string FileId(webUpload upload)
        {
            return FileId(upload.returnResponseXML);
        }

        private static string FileId(string reply)
        {
            // Status 0 must come right before the file id. A null reply counts as empty, and the
            // lazy group stops at the first closing tag.
            Match id = Regex.Match(reply ?? "", "<status>0</status><fileid>(.+?)</fileid>");
            Assert.True(id.Success, "no file id in: " + reply);
            return id.Groups[1].Value;
        }
    }
}
