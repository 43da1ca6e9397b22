using System;
using System.Windows.Forms;
using CloudConnect.Common;
using CloudConnect.Utility;

namespace CloudConnect.Example
{
    /// <summary>
    /// Plays the add-in's part: opens the sign-in dialog, then tells what the sign-in brought.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: CloudConnect.Example USER PASSWORD GATEWAY");
                return 2;
            }
            Application.Run(new logonOtp504(args[0], args[1], args[2]));

            if (string.IsNullOrEmpty(AAA.apiInfo.tokenString) || AAA.apiInfo.pi == null)
            {
                Console.WriteLine("token: none");
                return 1;
            }
            Console.WriteLine("token: yes");
            Console.WriteLine("package: " + AAA.apiInfo.pi.packageDisplay);
            Console.WriteLine("expire: " + AAA.apiInfo.pi.expire);
            Console.WriteLine("Create_Public_Share: " + AAA.apiInfo.pi.featureList.Create_Public_Share);
            return 0;
        }
    }
}
