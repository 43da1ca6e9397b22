/*
 * Signs in through the one-time-code dialog with the user, password and gateway given on the
 * command line, then reports the package read from the shared static AAA.apiInfo. With a fourth
 * argument it uploads that file to the root folder, pulls the new file id out of the reply, and
 * downloads the file again to compare bytes. It exits with 2 for wrong usage, 1 for a failed
 * sign-in or transfer, and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CloudConnect.Common;
using CloudConnect.Utility;

namespace CloudConnect.Example
{
    /// <summary>
    /// Plays the add-in's part: opens the sign-in dialog, then tells what the sign-in brought.
    /// Given a file in the current folder, it then uploads it and downloads it back.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: CloudConnect.Example USER PASSWORD GATEWAY [FILE]");
                return 2;
            }
            // Application.Run blocks until the dialog closes, and the outcome is then read from
            // AAA.apiInfo, not from the form.
            Application.Run(new logonOtp504(args[0], args[1], args[2]));

            // Both the token and the package info are needed, because the lines below read fields
            // of pi.
            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString) || AAA.apiInfo.pi == null)
            {
                Console.WriteLine("token: none");
                return 1;
            }
            Console.WriteLine("token: yes");
            Console.WriteLine("package: " + AAA.apiInfo.pi.packageDisplay);
            Console.WriteLine("expire: " + AAA.apiInfo.pi.expire);
            Console.WriteLine("Create_Public_Share: " + AAA.apiInfo.pi.featureList.Create_Public_Share);
            if (args.Length < 4) return 0;

            string file = args[3];
            webUpload upload = new webUpload();
            upload.userID = args[0];
            upload.fileName = file;
            // The name travels as Base64 of its UTF-8 bytes, so "a.txt" gives "YS50eHQ=".
            upload.base64FileName = SimpleBase64.Encode(file);
            upload.parentFolderID = "root";
            upload.filePath = file;
            upload.originalFilePath = file;
            upload.uploadAFile();
            Console.WriteLine("upload: " + upload.returnResponseXML);
            // The lazy group stops at the first closing tag, so a reply holding
            // <fileid>abc</fileid> yields abc.
            Match fileid = Regex.Match(upload.returnResponseXML, "<fileid>(.*?)</fileid>");
            if (!fileid.Success) return 1;

            webUpload download = new webUpload();
            download.downloadFileID = fileid.Groups[1].Value;
            download.downloadPath = "downloaded-" + file;
            download.downloadFile();
            // The download counts as successful only if the file appears and its bytes equal the
            // original.
            if (!File.Exists(download.downloadPath)) return 1;
            byte[] original = File.ReadAllBytes(file), copy = File.ReadAllBytes(download.downloadPath);
            bool equal = original.SequenceEqual(copy);
            Console.WriteLine("download: " + download.downloadPath + ", " + copy.Length + " bytes, " + (equal ? "equal to" : "different from") + " the original");
            return equal ? 0 : 1;
        }
    }
}
