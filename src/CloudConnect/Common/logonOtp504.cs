/*
 * Collects a one-time password in a small dialog. On OK, it passes the password to Utility.AAA
 * together with the user ID, password and service gateway given to the constructor, asks for a
 * token, and then closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace CloudConnect.Common
{
    public partial class logonOtp504 : Form
    {
        private static readonly ILog log = LogManager.GetLogger("logonOtp504");
        private string sid;
        private string progkey;
      
        
        private string userID = "";
        private string userPassword = "";

        private string servicegateway = "";
        public logonOtp504(string userID, string userPassword, string servicegateway)
        {
            this.userID = userID;
            this.userPassword = userPassword;
            this.servicegateway = servicegateway;
            // sid and progkey come from the application's resources and are passed to the
            // Utility.AAA constructor on each click.
            sid = global::CloudConnect.Properties.Resources.SID;
            progkey = global::CloudConnect.Properties.Resources.ProgKey;
            InitializeComponent();

        }

     
        private void logonOtp504_Load(object sender, EventArgs e)
        {
            this.Icon = Res.Settings.office_icon;
            this.Text = Res.Settings.FormTitle;

            button1.Text = Res.Strings.Strings.button_OK;


        }
      

       
        private void button1_Click(object sender, EventArgs e)
        {
   
            Cursor.Current = Cursors.WaitCursor;


           
            string autoDomain = "";
            try
            {
                // Any exception while reading the registry is swallowed, so autoDomain stays as
                // the empty string.
                autoDomain = Win32.RegistryHandler.getString("autoDomain", "");
              
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(autoDomain)) autoDomain = "";

            Utility.AAA aaa = new Utility.AAA(sid, progkey);

            // These values go into the static Utility.AAA.apiInfo, which is shared rather than
            // held per instance, so they must all be set before requestToken is called.
            Utility.AAA.apiInfo.serviceGatewayURL = servicegateway;
            Utility.AAA.apiInfo.userID = userID;
            Utility.AAA.apiInfo.userPassword = userPassword;
            Utility.AAA.apiInfo.autoDomain = autoDomain;
            // Only the exact setting "1" counts as private.
            Utility.AAA.apiInfo.isPrivate = Res.Settings.IsPrivate.Equals("1");
            aaa.userAuxPassword = TextBoxAuxpassword.Text;
            aaa.requestToken();

          
            Cursor.Current = Cursors.Default;
            this.Close();
        }

      

      
    }
}
