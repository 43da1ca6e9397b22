/*
 * Signs in against the shared local cloud server in four ways: through the one-time-code dialog,
 * through requestToken with and without a known gateway, with an earlier token, and through
 * requestServiceGateway. Every outcome is read from the static AAA.apiInfo, which each test first
 * replaces, usually through CloudStandIn.NewSession.
 */
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudConnect.Common;
using CloudConnect.Entity;
using CloudConnect.Utility;
using Xunit;

namespace CloudConnect.Tests
{
    [Collection("cloud")]
    public class SignInTests
    {
        private readonly CloudStandIn cloud;

        public SignInTests(CloudStandIn cloud)
        {
            this.cloud = cloud;
        }

        [Fact]
        public void DialogSignsInWithTheTypedOneTimeCodeOnce()
        {
            // "271828" is the code this test expects the server to accept for alice.
            string[] shown = SignInWithDialog("271828");
            Assert.Equal(new[] { "CloudConnect", "OK" }, shown);
            Assert.NotEqual("", AAA.apiInfo.tokenString);
            Assert.Equal("Basic 50 GB", AAA.apiInfo.pi.packageDisplay);
            Assert.Equal("2027-12-31", AAA.apiInfo.pi.expire);
            Assert.True(AAA.apiInfo.pi.featureList.Create_Public_Share);
            Assert.StartsWith("https://localhost:", AAA.apiInfo.webRelayURL);

            // A blank code must give no token, and the same code a second time must be refused
            // too.
            SignInWithDialog("");
            Assert.Equal("", AAA.apiInfo.tokenString);
            SignInWithDialog("271828");
            Assert.Equal("", AAA.apiInfo.tokenString);
        }

        [Fact]
        public void RequestTokenRefusesAWrongPasswordAndSignsInAPrivateAccount()
        {
            AAA aaa = CloudStandIn.NewSession("bob", "wrong");
            AAA.apiInfo.serviceGatewayURL = cloud.Gateway;
            // "2" is the result expected for a refused password, and the token must stay empty.
            Assert.Equal("2", aaa.requestToken());
            Assert.Equal("", AAA.apiInfo.tokenString);

            aaa = CloudStandIn.NewSession("carol", "Carol-Private3");
            AAA.apiInfo.serviceGatewayURL = cloud.Gateway;
            // The gateway is set by hand here, so the private flag is set by hand too.
            AAA.apiInfo.isPrivate = true;
            Assert.Equal("0", aaa.requestToken());
            Assert.NotEqual("", AAA.apiInfo.tokenString);
            Assert.Equal("Company", AAA.apiInfo.pi.packageDisplay);
        }

        [Fact]
        public void RequestTokenAsksThePortalWhenNoGatewayIsKnown()
        {
            AAA aaa = CloudStandIn.NewSession("bob", "Bob-Pass2");
            // No gateway is set, so requestToken has to look one up before signing in.
            Assert.Equal("0", aaa.requestToken());
            Assert.Equal(cloud.Gateway, AAA.apiInfo.serviceGatewayURL);
            Assert.False(AAA.apiInfo.pi.featureList.Create_Public_Share);
        }

        [Fact]
        public void RequestTokenWithTheEarlierTokenKeepsIt()
        {
            AAA aaa = CloudStandIn.NewSession("bob", "Bob-Pass2");
            AAA.apiInfo.serviceGatewayURL = cloud.Gateway;
            Assert.Equal("0", aaa.requestToken());
            string earlier = AAA.apiInfo.tokenString;

            // Given the earlier token, two further requests must both succeed and leave that token
            // unchanged.
            aaa.lastTokenString = earlier;
            Assert.Equal("0", aaa.requestToken());
            Assert.Equal("0", aaa.requestToken());
            Assert.Equal(earlier, AAA.apiInfo.tokenString);
        }

        [Fact]
        public void ServiceGatewayIsPublicOrPrivateOrRefused()
        {
            // carol is expected to get a private gateway and alice a public one; a wrong or empty
            // password gives status "2" and no gateway.
            CloudStandIn.NewSession("carol", "Carol-Private3").requestServiceGateway();
            Assert.Equal(cloud.Gateway, AAA.apiInfo.serviceGatewayURL);
            Assert.True(AAA.apiInfo.isPrivate);

            CloudStandIn.NewSession("alice", "Otp-Secret1").requestServiceGateway();
            Assert.Equal(cloud.Gateway, AAA.apiInfo.serviceGatewayURL);
            Assert.False(AAA.apiInfo.isPrivate);

            CloudStandIn.NewSession("alice", "wrong").requestServiceGateway();
            Assert.Equal("2", AAA.apiInfo.status);
            Assert.Equal("", AAA.apiInfo.serviceGatewayURL);

            CloudStandIn.NewSession("alice", "").requestServiceGateway();
            Assert.Equal("2", AAA.apiInfo.status);
        }

        /// <summary>Shows the dialog, types the code, clicks OK; returns the title and OK text shown.</summary>
        private string[] SignInWithDialog(string code)
        {
            // Filled on the UI thread, and it stays null if Shown never fires.
            string[] shown = null;
            AAA.apiInfo = new ApiInfo();
            // The form runs its own message loop on a separate thread set to STA, because Windows
            // Forms needs a single-threaded apartment.
            Thread ui = new Thread(() =>
            {
                logonOtp504 form = new logonOtp504("alice", "Otp-Secret1", cloud.Gateway);
                // Shown fires once the form is visible, and the click must close the dialog, which
                // ends Application.Run and the thread.
                form.Shown += delegate
                {
                    Button ok = Field<Button>(form, "button1");
                    shown = new[] { form.Text, ok.Text };
                    Assert.NotNull(form.Icon);
                    Field<TextBox>(form, "TextBoxAuxpassword").Text = code;
                    ok.PerformClick();
                };
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The 60-second join fails the test instead of hanging when the dialog stays open.
            Assert.True(ui.Join(60000), "the dialog did not close");
            return shown;
        }

        /// <summary>
        /// Reads a private control field by name. An unknown name makes GetField return null, and
        /// GetValue then throws.
        /// </summary>
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }
}
