/*
 * Runs a child dialog that logs a user in or signs one up against a remote web service, sending
 * the entered values as escaped query parameters on asynchronous GET requests. The OK button goes
 * through Connect to webClient_OpenReadCompleted. The sign-up button first switches the form to
 * sign-up mode, and on the next press goes through ReadSignUp to webSignUp_OpenReadCompleted. Both
 * handlers compare the plain-text reply with fixed words, and on "success" WriteUserInfo saves the
 * user name and login state to isolated storage. Messages appear in an inline panel that the timer
 * or a click hides, closing the dialog when _bIsLoginSuccess is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Threading;

namespace GifWebcamEffect
{
    public partial class Login : ChildWindow
    {
        IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
        DispatcherTimer timer = new DispatcherTimer();
        private EventArgs e2 = new EventArgs();

        public Login()
        {
            InitializeComponent();
            // The TimeSpan is days, hours, minutes, seconds, so each message stays for 5 seconds;
            // every message display starts the timer and timer_Tick stops it, so it fires once per
            // message.
            timer.Interval = new TimeSpan(0,0,0,5);
            timer.Tick += new EventHandler(timer_Tick); 

            // The title is chosen from the application's login state at construction; ChangedTitle
            // is public so it can be refreshed after that state changes.
            ChangedTitle();
        }

        public void ChangedTitle()
        {
            if((Application.Current as App).App_LoginState)
                Title = (Application.Current as App)._ResourcesStrings.strLoginTitle;
            else
                Title = (Application.Current as App)._ResourcesStrings.strSignupTitle;
        }

        public event EventHandler<EventArgs> MessageBoxChange;
        private bool _needResetLogin = false;
        public string strValue = "";
        private bool _bIsConnectHttp = false;
        private bool _bIsLoginSuccess = false;
        public bool _bIsNeedResetLogin
        {
            get { return _needResetLogin; }
            set { _needResetLogin = value; }
        }


        /// <summary>
        /// Uri.EscapeDataString keeps characters such as '&amp;' or spaces inside their own
        /// parameter; the handler is attached before the request starts, and the reply arrives in
        /// webClient_OpenReadCompleted.
        /// </summary>
        public void Connect(string strUserName,string strUserPassword) 
        {
            String query = "?username=" + Uri.EscapeDataString(strUserName) + "&password=" + Uri.EscapeDataString(strUserPassword);
            string url = "http://www.socialgalleries.example/social-galleries/index.php/login2/"+query;
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.OpenReadCompleted += new System.Net.OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri(url, UriKind.Absolute));
        }
        private void webClient_OpenReadCompleted(object sender, System.Net.OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                String strResult = sr.ReadToEnd();
                sr.Close();
                // Only the exact body "success" counts, so any other text, extra whitespace
                // included, shows the failure message; a successful login closes the dialog at
                // once, while sign-up shows a message first.
                if (strResult == "success")
                {
                    WriteUserInfo();
                    DialogResult = true;
                }
                else
                {
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App)._ResourcesStrings.strLoginFailed2;
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// The name is checked before the password, stopping at the first empty one; only text
        /// equal to "" counts as empty, so spaces reach Connect.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (txtUser.Text == "")
            {
                MessageBox.Show((Application.Current as App)._ResourcesStrings.strEnterUserName);
            }
           
            else if(txtPass.Password=="")
            {
                MessageBox.Show((Application.Current as App)._ResourcesStrings.strEnterPassword);
            }
            else
                Connect(this.txtUser.Text,this.txtPass.Password);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// Sign-up mode is shown by hiding OK and showing the email field with its label;
        /// btnSignUp_Click reads OKButton's visibility as the current mode, and ShowLogin reverses
        /// it.
        /// </summary>
        public void HideLogin()
        {
            OKButton.Visibility = Visibility.Collapsed;
            txtEmail.Visibility = Visibility.Visible;
            label3.Visibility = Visibility.Visible;
        }
        public void ShowLogin()
        {
            OKButton.Visibility = Visibility.Visible;
            txtEmail.Visibility = Visibility.Collapsed;
            label3.Visibility = Visibility.Collapsed;
        }

        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            // This is cleared first so that dismissing a later message cannot close the dialog
            // because of an earlier sign-up success. The first press only reveals the email field,
            // and a press while OK is hidden submits.
            _bIsLoginSuccess = false;
            if (OKButton.Visibility == Visibility.Visible)
            {
                HideLogin();
                return;
            }
            else
                ReadSignUp();
        }
        /// <summary>
        /// The fields are checked in the order name, password, email, stopping at the first empty
        /// one; the email only needs to contain an '@' before the escaped values are sent.
        /// </summary>
        private void ReadSignUp()
        {
            if (txtUser.Text == "")
            {
                MessageBox.Show((Application.Current as App)._ResourcesStrings.strEnterUserName);
            }

            else if (txtPass.Password == "")
            {
                MessageBox.Show((Application.Current as App)._ResourcesStrings.strEnterPassword);
            }
            else if (txtEmail.Text == "")
            {
                MessageBox.Show((Application.Current as App)._ResourcesStrings.strSignupEmail);
            }
            else
            {
                string name = txtUser.Text;
                string password = txtPass.Password;
                string email = txtEmail.Text;
                int i = email.IndexOf('@');
                if (i == -1)
                {
                    MessageBox.Show((Application.Current as App)._ResourcesStrings.strSignupEmailValid);
                }
                else
                {
                    string url = "http://socialgalleries.example/social-galleries/index.php/signup2?username=" + Uri.EscapeDataString(name) + "&password=" + Uri.EscapeDataString(password) + "&email=" + Uri.EscapeDataString(email);
                    System.Net.WebClient web = new System.Net.WebClient();
                    web.OpenReadAsync(new Uri(url, UriKind.RelativeOrAbsolute));
                    web.OpenReadCompleted += new System.Net.OpenReadCompletedEventHandler(webSignUp_OpenReadCompleted);
                }
            }
        
        }
        private void webSignUp_OpenReadCompleted(object sender, System.Net.OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                String strResult = sr.ReadToEnd();
                sr.Close();

                // Setting _bIsLoginSuccess makes the timer tick or a click on the message close
                // the dialog with true; the application is also switched to the logged-in state
                // with its logo bitmap cleared.
                if (strResult == "success")
                {
                    WriteUserInfo();
                    StackMessageBox.Visibility = Visibility.Visible;
                    MessageBoxEx.Text = (Application.Current as App)._ResourcesStrings.strSignupSuccess;
                    timer.Start();
                    _bIsLoginSuccess = true;

                    (Application.Current as App).App_LoginState = true;
                    (Application.Current as App).App_Logobitmap = null;

                    txtEmail.Text = "";

                }
                else 
                {
                    // Only "usererror" and "emailerror" get their own messages; any other reply,
                    // like a failed request, leaves the form as it is with no message.
                    if (strResult == "usererror")
                    {
                        StackMessageBox.Visibility = Visibility.Visible;
                        MessageBoxEx.Text = (Application.Current as App)._ResourcesStrings.strSignupUserError;
                        timer.Start();
                    }
                    else if (strResult == "emailerror")
                    {
                        StackMessageBox.Visibility = Visibility.Visible;
                        MessageBoxEx.Text = (Application.Current as App)._ResourcesStrings.strSignupEmailError;
                        timer.Start();
                    }
                }
                
            }
        }
        /// <summary>
        /// The name saved is the one in txtUser, not one from the server. FileMode.Create recreates
        /// Data.txt, so it holds one line, e.g. "UserName:ann;" for user ann. The name is also
        /// copied into the root MainPage, and the logged-in state goes into a second file.
        /// </summary>
        private void WriteUserInfo() 
        {
            
            string username = txtUser.Text;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("Data.txt", FileMode.Create, store))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        MainPage mainPage = (MainPage)Application.Current.RootVisual;
                        mainPage.strUserName = username;
                        sw.WriteLine("UserName:" + username + ";");

                        sw.Close();
                        store.Dispose();
                    }
            }
            (Application.Current as App).App_Logobitmap = null;

            WriteLoginState(true);
        }

        /// <summary>
        /// bool.ToString writes "True" or "False" at the start of LoginState.txt; here it is only
        /// called with true.
        /// </summary>
        private void WriteLoginState(bool bValue)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fs = new IsolatedStorageFileStream("LoginState.txt", FileMode.OpenOrCreate, store))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(bValue.ToString());

                        sw.Close();
                        store.Dispose();
                    }
            }
        }

        /// <summary>
        /// A click dismisses the message before the 5-second timer does, with the same steps as
        /// timer_Tick, including closing the dialog after a sign-up success.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            timer.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
                DialogResult = true;
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;
            MessageBoxEx.Text = "";
            if (_bIsLoginSuccess)
                DialogResult = true;
        }

    }


}
