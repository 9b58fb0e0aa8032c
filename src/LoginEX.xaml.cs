/*
 * Runs a login window with a sign-in tab, a sign-up tab and a verification-code step. The change
 * handlers copy input into the static Credentials state, color the validation icons and call
 * CheckInput, which enables each submit button only when its fields pass. The click handlers call
 * Credentials.Register or Credentials.Login, or post a code to the server, and report each outcome
 * in an Error dialog. Window_Closing reads Credentials.loggedIn, so every successful path must set
 * it before calling Close, or closing this window shuts the application down.
 */
using System;
using System.Collections.Specialized;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using pellevel.TempUI;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Net;
namespace pellevel
{
    public partial class LoginEX : Window
    {
        public LoginEX()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so the check lets the window be dragged
        /// from any spot that doesn't handle the press itself.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Recomputes both submit buttons from the current field contents and sets their opacity to
        /// match, so a disabled button looks faded. It is called from every change handler.
        /// </summary>
        private void CheckInput()
        {
            // The change handlers that call this can be raised while InitializeComponent is still
            // building the window, when these fields may not be assigned yet.
            if (btnSignUp != null)
            {
                // Sign-up needs a parseable e-mail address, a user name of at least 5 characters
                // and a strength score of at least 2. Because CheckStrength returns 1 below 8
                // characters, "abcdefgh" scores 1 and keeps the button disabled, while "abcdefg1"
                // scores 2 and enables it.
                if (IsValidEmail(tbEmail.Text) && tbUsernameu.Text.Length > 4 && CheckStrength(tbPassu.Password) > 1)
                {
                    Credentials.CheckInputs = true;
                    btnSignUp.IsEnabled = true;
                    btnSignUp.Opacity = 1;
                }
                else
                {
                    Credentials.CheckInputs = false;
                    btnSignUp.IsEnabled = false;
                    btnSignUp.Opacity = 0.5;
                }
            }
            if (btnSignIn != null)
            {
                // Sign-in needs at least 4 characters of user name or e-mail and at least 7 of
                // password, neither of them the placeholder.
                if (tbUsername.Text.Length >= 4 && tbPass.Password.Length > 6 && tbUsername.Text != "ایمیل یا نام کاربری" && tbPass.Password != "Password")
                {
                    btnSignIn.IsEnabled = true;
                    btnSignIn.Opacity = 1;
                }
                else
                {
                    btnSignIn.IsEnabled = false;
                    btnSignIn.Opacity = 0.5;
                }
            }
        }
        /// <summary>
        /// Closing without a login ends the whole application. The successful login paths set
        /// loggedIn first, so their Close leaves the application running.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Credentials.loggedIn == false)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Clears the placeholder on first focus and sets full opacity. The same pattern repeats
        /// for each input below, and the placeholders are also compared literally in CheckInput and
        /// the change handlers, so a placeholder must match in every place.
        /// </summary>
        private void tbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbUsername.Text == "ایمیل یا نام کاربری")
            {
                tbUsername.Text = "";
                tbUsername.Opacity = 1;
            }
        }

        private void tbPass_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbPass.Password == "Password")
            {
                tbPass.Password = "";
                tbPass.Opacity = 1;
            }
        }

        private void tbEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbEmail.Text == "ایمیل")
            {
                tbEmail.Text = "";
                tbEmail.Opacity = 1;
            }
        }

        private void tbUsernameu_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbUsernameu.Text == "نام کاربری")
            {
                tbUsernameu.Text = "";
                tbUsernameu.Opacity = 1;
            }
        }

        private void tbPassu_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbPassu.Password == "Password")
            {
                tbPassu.Password = "";
                tbPassu.Opacity = 1;
            }
        }
        /// <summary>
        /// Scores a password from 0 to 5: 0 when empty, 1 when shorter than 8, otherwise one point
        /// each for reaching 8 characters, reaching 12, containing a digit, mixing lower and upper
        /// case, and containing a listed symbol. For example, "Password1" scores 1 + 1 + 1 = 3, and
        /// adding "!!!" to reach 12 characters gives 5.
        /// </summary>
        private int CheckStrength(string password)
        {
            int score = 0;

            if (password.Length < 1)
                return 0;
            // Short passwords stop here, so digits, case or symbols never raise them above 1.
            if (password.Length < 8)
                return 1;
            if (password.Length >= 8)
                score++;
            if (password.Length >= 12)
                score++;
            if (Regex.Match(password, @"\d+", RegexOptions.ECMAScript).Success)
                score++;
            if (Regex.Match(password, @"[a-z]", RegexOptions.ECMAScript).Success &&
              Regex.Match(password, @"[A-Z]", RegexOptions.ECMAScript).Success)
                score++;
            if (Regex.Match(password, @"[!,@,#,$,%,^,&,*,?,_,~,-,£,(,)]", RegexOptions.ECMAScript).Success)
                score++;

            return score;
        }
        /// <summary>
        /// Colors passIcon by strength from red (1) to forest green (5), then rechecks the buttons
        /// and stores the password.
        /// </summary>
        private void tbPassu_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (tbPassu.Password != "Password")
            {
                switch (CheckStrength(tbPassu.Password))
                {
                    case 1:
                        passIcon.Foreground = Brushes.Red;
                        break;
                    case 2:
                        passIcon.Foreground = Brushes.Yellow;
                        break;
                    case 3:
                        passIcon.Foreground = Brushes.YellowGreen;
                        break;
                    case 4:
                        passIcon.Foreground = Brushes.Green;
                        break;
                    case 5:
                        passIcon.Foreground = Brushes.ForestGreen;
                        break;
                    // Reached for score 0, an empty password.
                    default:
                        passIcon.Foreground = Brushes.White;
                        break;
                }
            }
            CheckInput();
            Credentials.password = tbPassu.Password;
        }

        /// <summary>
        /// Runs CheckInput and recolors IconEmail on each edit. It stores the address as typed,
        /// even when it is invalid.
        /// </summary>
        private void tbEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbEmail.Text != "ایمیل" && tbEmail != null)
            {
                CheckInput();
                if (IsValidEmail(tbEmail.Text))
                {
                    IconEmail.Foreground = Brushes.Green;
                }
                else
                {
                    IconEmail.Foreground = Brushes.Red;
                }
                Credentials.email = tbEmail.Text;

            }
        }

        private void tbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInput();
        }

        private void tbPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            CheckInput();
        }

        /// <summary>
        /// Copies the sign-up fields into Credentials before Register, which works from that shared
        /// state rather than from parameters.
        /// </summary>
        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            Credentials.username = tbUsernameu.Text;
            Credentials.email = tbEmail.Text;
            Credentials.password = tbPassu.Password;
            try
            {
                // A result of 1 counts as success; any other value shows Credentials.Response as
                // the failure message.
                if (Credentials.Register() == 1)
                {
                    BitmapImage bitImg = new BitmapImage(new Uri(@"/Assets/Success.png", UriKind.Relative));
                    new Error()
                    {
                        img = { Source = bitImg },
                        Title = "Success",
                        tblMessage = { Text = "ثبت نام با موفقیت انجام شد!" }
                    }.ShowDialog();
                    // Switches to the sign-in tab so the user can log in with the new account.
                    tab_sign_in.IsSelected = true;
                }
                else
                {
                    Error err = new Error();
                    err.tblMessage.Text = Credentials.Response;
                    // Two known server codes get localized messages. Any other response is shown
                    // as raw text.
                    if (Credentials.Response == "existing_user_email")
                    {
                        err.tblMessage.Text = "این ایمیل قبلا ثبت شده است!";
                    }
                    if (Credentials.Response == "existing_user_login")
                    {
                        err.tblMessage.Text = "این نام کاربری قبلا ثبت شده است!";
                    }

                    err.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                new Error()
                {
                    tblMessage = { Text = ex.Message }
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the sign-in fields into Credentials and sets Credentials.mail before calling
        /// Login.
        /// </summary>
        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            Credentials.username = tbUsername.Text;
            Credentials.password = tbPass.Password;
            Credentials.mail = true;
            int login = 0;
            try
            {
                // Any exception ends the handler after the dialog, so the result checks below run
                // only when Login returned.
                login = Credentials.Login();
            }
            catch (Exception ex)
            {
                new Error()
                {
                    tblMessage = { Text = ex.Message }
                }.ShowDialog();
                return;
            }
            // Writing to the registry and setting loggedIn both happen before Close, so
            // Window_Closing sees the login.
            if (login == 1)
            {
                Credentials.WriteToRegistry();
                Credentials.loggedIn = true;
                this.Close();
            }
            else if (login == -1)
            {
                // A result of -1 hides Sin and shows SinS. btnReturn_Click or an expired code
                // swaps them back.
                Sin.Visibility = Visibility.Collapsed;
                SinS.Visibility = Visibility.Visible;
            }
            else
            {
                // Any other result reports a failure, and the generic "Login Failed" response gets
                // a localized message.
                Error err = new Error();
                err.tblMessage.Text = Credentials.Response;
                if (Credentials.Response == "Login Failed")
                {
                    err.tblMessage.Text = "نام کاربری یا رمز عبور اشتباه است";
                }
                err.ShowDialog();
            }        
        }

        /// <summary>
        /// Passes the link's absolute URI to Process.Start and marks the event handled, so the
        /// hyperlink does no navigation of its own.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Posts the entered code, together with the stored user name, password and device ID, to
        /// the verification endpoint. It then branches on the exact response text.
        /// </summary>
        private void btnSendC3_Click(object sender, RoutedEventArgs e)
        {
            
            // Only a 5-character code is sent. Any other length is rejected locally without a
            // request.
            if (tbCode.Text.Length == 5)
            {
                try
                {
                    string verifyUrl = Misc.host + "/non-wordpress/App/credentials/VerifyEmail.php";
                    WebClient client = new WebClient();
                    NameValueCollection values = new NameValueCollection();
                    values.Add("loginUser", Credentials.username);
                    values.Add("loginPass", Credentials.password);
                    values.Add("code", tbCode.Text);
                    values.Add("ssid", Credentials.DeviceID());
                    // The collected values are posted as the form body alone, so the password
                    // stays out of the URL.
                    byte[] result = client.UploadValues(verifyUrl, "POST", values);
                    string response = System.Text.Encoding.UTF8.GetString(result);
                    // An expired code returns the user to the Sin panel, where signing in again
                    // starts the step over.
                    if (response == "timeout!")
                    {
                        new Error()
                        {
                            tblMessage = { Text = "کد منقضی شده است!" }
                        }.ShowDialog();
                        SinS.Visibility = Visibility.Collapsed;
                        Sin.Visibility = Visibility.Visible;
                    }
                    else if (response == "wrong!")
                    {
                        // A wrong code leaves SinS visible so the user can retry.
                        new Error()
                        {
                            tblMessage = { Text = "کد صحیح نیست!" }
                        }.ShowDialog();
                    }
                    else if (response == "First Login Failed")
                    {
                        new Error()
                        {
                            tblMessage = { Text = "خطا!" }
                        }.ShowDialog();
                    }
                    else if (response == "" || response == null)
                    {
                        new Error()
                        {
                            tblMessage = { Text = "خطا!" }
                        }.ShowDialog();
                    }
                    else
                    {
                        // Any response not matched above is taken as the session token, stored,
                        // written to the registry and marked as logged in, in that order before
                        // Close.
                        Credentials._token = response;
                        Credentials.WriteToRegistry();
                        Credentials.loggedIn = true;
                        // Show rather than ShowDialog returns at once, so this window closes while
                        // the notice stays open.
                        new Error()
                        {
                            img = { Visibility = Visibility.Collapsed },
                            tblMessage = { Text = "از این پس روی این سیستم به صورت خودکار لاگین میشوید." }
                        }.Show();
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    new Error()
                    {
                        tblMessage = { Text = ex.Message }
                    }.ShowDialog();
                }
            }
            else
            {
                new Error()
                {
                    tblMessage = { Text = "کد صحیح نیست!" }
                }.ShowDialog();
            }
        }

        private void tbCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbCode.Text == "کد فعال سازی")
            {
                tbCode.Text = "";
                tbCode.Opacity = 1;
            }
        }

        /// <summary>
        /// Stores the user name and colors IconUser red below 5 characters. This matches the length
        /// rule CheckInput applies to sign-up.
        /// </summary>
        private void tbUsernameu_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbUsernameu.Text != "نام کاربری" && tbUsername != null)
            {
                Credentials.username = tbUsernameu.Text;
                if (tbUsernameu.Text.Length < 5)
                {
                    IconUser.Foreground = Brushes.Red;
                }
                else
                {
                    IconUser.Foreground = Brushes.Green;
                }
                CheckInput();
            }
        }

        /// <summary>
        /// Leaves the code step and shows the Sin panel again without contacting the server.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            SinS.Visibility = Visibility.Collapsed;
            Sin.Visibility = Visibility.Visible;
        }
    }
}
