/*
 * Checks the sign-up and log-in dialog and the reaction to the portal page's title keyword,
 * against the server that TestBase starts. The dialog tests open it from the main page, type into
 * its three fields and read the result from the message box, the console output, isolated storage
 * and the app's watermark bitmap. Users are registered on the server directly through Get when a
 * test needs one that already exists. The keyword tests write a portal page before Start and wait
 * for the banners or the ad window to change.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Silverlight;
using Xunit;

namespace GifWebcamEffect.Tests
{
    // Sign up, log in and the portal page's keywords, against the server stand-in.
    public class WebServiceTests : TestBase
    {
        /// <summary>
        /// Counts the names handed out in this process, so every test works with a user the server
        /// has not seen.
        /// </summary>
        private static int _users;

        [Fact]
        public void SignUpStoresTheUserDropsTheWatermarkAndClosesAfterTheMessage()
        {
            Login dialog = OpenDialog();
            Assert.Equal("Sign up", dialog.Title);
            // The first click switches the dialog to sign-up mode, showing the email field and
            // hiding OKButton; the second click submits.
            Click("btnSignUp");
            Assert.Equal(Visibility.Visible, Find<TextBox>("txtEmail").Visibility);
            Assert.Equal(Visibility.Collapsed, Find<Button>("OKButton").Visibility);
            string name = NewName();
            Type(name, "secret", name + "@example.com");
            Click("btnSignUp");

            Pump(() => Find<TextBox>("MessageBoxEx").Text != "");
            Assert.Equal("You have signed up. Welcome!", Find<TextBox>("MessageBoxEx").Text);
            Assert.Equal("UserName:" + name + ";", Stored("Data.txt").Trim());
            Assert.Equal("True", Stored("LoginState.txt").Trim());
            // A successful sign-up clears the watermark bitmap.
            Assert.Null(App.App_Logobitmap);
            Assert.Equal(name, Page.strUserName);
            // The message box's second child closes the message, and after it the dialog.
            Plugin.Click(Find<StackPanel>("StackMessageBox").Children[1]);
            Assert.Empty(Plugin.Windows);
        }

        [Theory]
        [InlineData("", "pw", "a@example.com", "Please enter your user name.")]
        [InlineData("ann", "", "a@example.com", "Please enter your password.")]
        [InlineData("ann", "pw", "", "Please enter your email address.")]
        [InlineData("ann", "pw", "example.com", "Please enter a valid email address.")]
        public void SignUpRefusesMissingOrInvalidInput(string name, string password, string email, string message)
        {
            // Each row leaves exactly one field empty or malformed; the app rejects it before
            // sending any signup2 request.
            OpenDialog();
            Click("btnSignUp");
            Type(name, password, email);
            Click("btnSignUp");

            Assert.Contains("MessageBox: " + message, Output);
            Assert.DoesNotContain("signup2", Output);
        }

        [Theory]
        [InlineData(true, "This user name is already taken.")]
        [InlineData(false, "This email address is already signed up.")]
        public void SignUpShowsTheServersRefusal(bool sameName, string message)
        {
            // Registers a user first, so that either its name or its email is already known to the
            // server.
            string taken = NewName();
            Get("signup2?username=" + taken + "&password=pw&email=" + taken + "@example.com");
            string other = NewName();
            OpenDialog();
            Click("btnSignUp");
            // sameName reuses the taken name with a fresh email; otherwise a fresh name is paired
            // with the taken email.
            Type(sameName ? taken : other, "pw", (sameName ? other : taken) + "@example.com");
            Click("btnSignUp");

            Pump(() => Find<TextBox>("MessageBoxEx").Text != "");
            Assert.Equal(message, Find<TextBox>("MessageBoxEx").Text);
            // A refused sign-up stores no user and keeps the watermark.
            Assert.Equal("", Stored("Data.txt"));
            Assert.NotNull(App.App_Logobitmap);
        }

        [Fact]
        public void LogInStoresTheUserAndTheNextStartFindsIt()
        {
            string name = NewName();
            Get("signup2?username=" + name + "&password=pw&email=" + name + "@example.com");
            OpenDialog();
            Type(name, "pw", "");
            Click("OKButton");

            Pump(() => Plugin.Windows.Count == 0);
            Assert.Null(App.App_Logobitmap);
            Assert.Equal("UserName:" + name + ";", Stored("Data.txt").Trim());
            Assert.Equal("True", Stored("LoginState.txt").Trim());

            // The second Start reads the stored state again, so the dialog opens as "Log in" with
            // the user already known.
            Assert.Equal("Log in", OpenDialog().Title);
            Assert.Null(App.App_Logobitmap);
            Assert.Equal(name, Page.strUserName);
        }

        [Fact]
        public void LogInFailureShowsTheMessageForFiveSeconds()
        {
            OpenDialog();
            Type(NewName(), "wrong", "");
            Click("OKButton");
            StackPanel message = Find<StackPanel>("StackMessageBox");

            // The message appears only after the server's reply, so the test waits for it.
            Pump(() => message.Visibility == Visibility.Visible);
            Assert.Equal("Login failed. Check your user name and password.", Find<TextBox>("MessageBoxEx").Text);
            DateTime shown = DateTime.Now;
            Pump(() => message.Visibility == Visibility.Collapsed);
            // Checked against 4 seconds rather than 5 to leave room for timer and polling delays.
            Assert.True((DateTime.Now - shown).TotalSeconds >= 4);
            // The dialog stays open after a failed log-in, and no login state is stored.
            Assert.Single(Plugin.Windows);
            Assert.Equal("", Stored("LoginState.txt"));
        }

        [Theory]
        [InlineData("", "pw", "Please enter your user name.")]
        [InlineData("ann", "", "Please enter your password.")]
        public void LogInRefusesEmptyFields(string name, string password, string message)
        {
            OpenDialog();
            Type(name, password, "");
            Click("OKButton");

            Assert.Contains("MessageBox: " + message, Output);
            Assert.DoesNotContain("login2", Output);
        }

        [Theory]
        [InlineData("ALROLOR0", Visibility.Collapsed)]
        [InlineData("ALROLOR1", Visibility.Visible)]
        public void PortalKeywordSwitchesTheBanners(string keyword, Visibility banners)
        {
            PortalPage("<title>" + keyword + "</title>");
            Start();
            WebBrowser first = Find<WebBrowser>("webBrowser1");
            WebBrowser second = Find<WebBrowser>("webBrowser2");
            // The banners are first set to the opposite state, so the wait only passes once the
            // app has set them from the keyword.
            first.Visibility = second.Visibility = banners == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

            Pump(() => first.Visibility == banners && second.Visibility == banners);
        }

        [Theory]
        [InlineData("ALROLOR2", "myoindex.php")]
        [InlineData("ALROLOR3", "myoindex2.php")]
        public void PortalKeywordOpensTheAdWindow(string keyword, string adPage)
        {
            PortalPage("<title>" + keyword + "</title>");
            Start();

            Pump(() => Plugin.Windows.Count == 1);
            Assert.IsType<Advertisement>(Plugin.Windows[0]);
            // The ad window may navigate more than once; only the last navigation is checked.
            string lastNavigation = Output.Split('\n').Last(line => line.StartsWith("navigate:")).Trim();
            Assert.Equal("navigate: http://www.portal.example/" + adPage + "?pcode=gifwebcameffect", lastNavigation);
        }

        /// <summary>
        /// Starts the app and opens the dialog from btnSignup on the main page; Single fails if any
        /// other window is open.
        /// </summary>
        private Login OpenDialog()
        {
            Start();
            Click("btnSignup");
            return (Login)Plugin.Windows.Single();
        }

        private static void Type(string name, string password, string email)
        {
            Find<TextBox>("txtUser").Text = name;
            Find<PasswordBox>("txtPass").Password = password;
            Find<TextBox>("txtEmail").Text = email;
        }

        private static string NewName()
        {
            // The process id keeps names apart between runs, and the counter keeps them apart
            // within a run, giving names such as user1234x1.
            return "user" + Environment.ProcessId + "x" + ++_users;
        }
    }
}
