/*
 * Runs a login window with three paths: signing in, signing up through phone verification, and
 * confirming a phone code when the server asks for one at sign-in. Text and password change
 * handlers call CheckInput, which turns the sign-in and sign-up buttons on only while the typed
 * values pass its rules. Button handlers copy the typed values into the static Credentials class.
 * They then call Credentials methods or post form values with WebClient to scripts under
 * Misc.host, and show or hide panels by Visibility according to the exact reply string. Each path
 * that ends signed in goes through LoginValid, which sets Credentials.loggedIn before closing so
 * that Window_Closing lets the application keep running; any other close shuts the application
 * down.
 */
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.Mail;
using System.Text;
using System.Windows.Media.Animation;
using System.Net;
using System;
using System.Text.RegularExpressions;
using System.Windows.Navigation;
using System.Diagnostics;
using pellevel.TempUI;

namespace pellevel
{
    public partial class Login : Window
    {
        /// <summary>
        /// Phone number taken from a sign-in reply of the form "ssid:&lt;phone&gt;"; NewSystem
        /// masks it for display and sends the code request for it.
        /// </summary>
        string aPhone;
        public Login()
        {
            InitializeComponent();
            // Sign-up starts disabled and dimmed; CheckInput turns it on once the email, name and
            // password pass its rules.
            btnSignUp.IsEnabled = false;
            btnSignUp.Opacity = 0.5;
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left-button press anywhere on the window background starts a drag, so the whole
            // window can be moved like a title bar; DragMove needs the left button down, which
            // this check ensures.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
            
        }
        /// <summary>
        /// Re-checks both forms on every change event and sets each button's IsEnabled and Opacity
        /// together, dimmed to 0.5 when off. The null checks cover change events that arrive before
        /// the buttons exist.
        /// </summary>
        private void CheckInput()
        {
            if(btnSignUp != null)
            {
                // Sign-up needs a parsable email, a name of at least five characters and a
                // CheckStrength score of 3 or more, which means eight characters plus two more
                // points. For example "Abcdefgh1" scores 3 and passes, while "abcdefgh1" scores 2
                // and does not.
                if (IsValidEmail(tbEmail.Text) && tbUsernameu.Text.Length > 4 && CheckStrength(tbPassu.Password) > 2)
                {
                    // The same verdict is kept in the shared Credentials state alongside the
                    // button.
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
            if(btnSignIn != null)
            {
                // Sign-in rules: the name needs at least 4 characters and the password at least 7,
                // neither of them the placeholder.
                if(tbUsername.Text.Length >= 4 && tbPass.Password.Length > 6 && tbUsername.Text != "ایمیل یا نام کاربری" && tbPass.Password != "Password")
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
        /// Closing without signing in ends the whole application. LoginValid sets loggedIn before
        /// it closes, so a successful close leaves the application running.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Check If LogedIn
            if(!Credentials.loggedIn)
            {
                Application.Current.Shutdown();
            }
        }
        private void tbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is cleared only while it is still shown, so text the user typed
            // survives losing and regaining focus; the other GotFocus handlers follow the same
            // pattern.
            if(tbUsername.Text == "ایمیل یا نام کاربری")
            {
                tbUsername.Text = "";
                tbUsername.Opacity = 1;
            }
            
        }

        private void tbPass_GotFocus(object sender, RoutedEventArgs e)
        {
            // The password placeholder is the literal "Password"; CheckInput and
            // tbPassu_PasswordChanged test for the same literal.
            if(tbPass.Password == "Password")
            {
                tbPass.Password = "";
                tbPass.Opacity = 1;
            }
        }

        private void tbEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            if(tbEmail.Text == "ایمیل")
            {
                tbEmail.Text = "";
                tbEmail.Opacity = 1;
            }
        }

        /// <summary>
        /// Returns from sign-up to sign-in. Once the user has passed the first phone step, the
        /// sign-up steps go back to the phone panel, so sign-up opens there again.
        /// </summary>
        private void btnSignInS_Click(object sender, RoutedEventArgs e)
        {
            if(Sup3.Visibility == Visibility.Visible ||
                Sup1.Visibility == Visibility.Visible)
            {
                Sup3.Visibility = Sup1.Visibility = Visibility.Collapsed;
                Sup2.Visibility = Visibility.Visible;
            }
         


            // Hidden keeps the sign-up panel's layout space, whereas the inner steps above are
            // Collapsed and give theirs up.
            Sup.Visibility = Visibility.Hidden;
            Sin.Visibility = Visibility.Visible;
            // The header buttons swap so that the visible one leads to the form not shown.
            btnIn.Visibility = Visibility.Collapsed;
            btnUp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows sign-up over sign-in; unlike btnUp_Click it leaves btnIn and btnUp as they are.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Sin.Visibility = Visibility.Hidden;
            Sup.Visibility = Visibility.Visible;
        }

        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            // The name and password stay in Credentials after this call, and btnSendC2_Click and
            // btnSendC3_Click post them later with the phone code.
            Credentials.username = tbUsername.Text;
            Credentials.password = tbPass.Password;
            int login = 0;
            try
            {
                // An exception from Login is shown and ends the handler, so the reply checks below
                // run only after a completed call.
                login = Credentials.Login();
            }
            catch (Exception ex)
            {
                Error err = new Error();
                err.tblMessage.Text = ex.Message;
                err.ShowDialog();
                return;
            }
            // A result of 1 means signed in; otherwise Credentials.Response picks the case. The
            // comparison is exact, so "First Login!" switches from GridM to GridA only with its
            // trailing newline.
            if (login == 1)
            {
                // The session is written to the registry before LoginValid closes the window.
                Credentials.WriteToRegistry();
                LoginValid();
            }
            else if(Credentials.Response == "First Login!\n")
            {
                GridM.Visibility = Visibility.Collapsed;
                GridA.Visibility = Visibility.Visible;
            }
            else if(Credentials.Response.StartsWith("ssid:"))
            {
                // Splitting with a count of 2 keeps everything after the first colon, so
                // "ssid:a:b" gives "a:b" as the phone.
                string[] result = Credentials.Response.Split(new char[] { ':' }, 2);
                aPhone = result[1];
                NewSystem();
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = Credentials.Response;
                err.ShowDialog();               
            }
        }

        private void btnSignUp_Click(object sender, RoutedEventArgs e)
        {
            Credentials.username = tbUsernameu.Text;
            Credentials.email = tbEmail.Text;
            Credentials.password = tbPassu.Password;
            try
            {
                // Register returning 1 means success; any other value shows Credentials.Response,
                // and an exception shows its message.
                if(Credentials.Register() == 1)
                {
                    Error err = new Error();
                    // The Error window serves as a success dialog here by swapping in the success
                    // image and title.
                    err.img.Source = new BitmapImage(new Uri(@"/Assets/Success.png", UriKind.Relative));
                    err.Title = "Success";
                    err.tblMessage.Text = "ثبت نام با موفقیت انجام شد!";
                    err.ShowDialog();
                    // ShowDialog blocks, so the panels switch only after the user dismisses the
                    // message.
                    Sup3.Visibility = Sup1.Visibility = Sup.Visibility = Visibility.Collapsed;
                    // A later sign-up starts again at the phone step.
                    Sup2.Visibility = Visibility.Visible;
                    Sin.Visibility = Visibility.Visible;
                }
                else
                {
                    Error err = new Error();
                    err.tblMessage.Text = Credentials.Response;
                    err.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Error err = new Error();
                err.tblMessage.Text = ex.Message;
                err.ShowDialog();
            }
        }

        private void tbUsernameu_GotFocus(object sender, RoutedEventArgs e)
        {
            if(tbUsernameu.Text == "نام کاربری")
            {
                tbUsernameu.Text = "";
                tbUsernameu.Opacity = 1;
            }
        }

        private void tbPassu_GotFocus(object sender, RoutedEventArgs e)
        {
            if(tbPassu.Password == "Password")
            {
                tbPassu.Password = "";
                tbPassu.Opacity = 1;
            }
        }
        /// <summary>
        /// Scores 0 for an empty password and 1 for fewer than eight characters. Otherwise it gives
        /// one point each for reaching eight characters, reaching twelve, containing a digit,
        /// containing both lower and upper case, and containing a listed symbol, for 1 to 5. For
        /// example, a 14-character password with a digit, both cases and "!" scores 5.
        /// </summary>
        private int CheckStrength(string password)
        {
            int score = 0;

            if (password.Length < 1)
                return 0;
            if (password.Length < 8)
                return 1;

            if (password.Length >= 8)
                score++;
            if (password.Length >= 12)
                score++;
            // With ECMAScript matching, \d covers only the ASCII digits 0 to 9.
            if (Regex.Match(password, @"\d+", RegexOptions.ECMAScript).Success)
                score++;
            if (Regex.Match(password, @"[a-z]", RegexOptions.ECMAScript).Success &&
              Regex.Match(password, @"[A-Z]", RegexOptions.ECMAScript).Success)
                score++;
            if (Regex.Match(password, @"[!,@,#,$,%,^,&,*,?,_,~,-,£,(,)]", RegexOptions.ECMAScript).Success)
                score++;
            return score;
        }
        private void tbPassu_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The icon colour is left alone while the placeholder is shown, but CheckInput and the
            // stored password still update.
            if(tbPassu.Password != "Password")
            {
                // Scores 1 and 2 give red, 3 yellow, 4 yellow-green and 5 forest green; 0, from an
                // empty password, falls to the white default.
                switch (CheckStrength(tbPassu.Password))
                {
                    case 1:
                        passIcon.Foreground = Brushes.Red;
                        break;
                    case 2:
                        passIcon.Foreground = Brushes.Red;
                        break;
                    case 3:
                        passIcon.Foreground = Brushes.Yellow;
                        break;
                    case 4:
                        passIcon.Foreground = Brushes.YellowGreen;
                        break;
                    case 5:
                        passIcon.Foreground = Brushes.ForestGreen;
                        break;
                    default:
                        passIcon.Foreground = Brushes.White;
                        break;
                }
            }
            CheckInput();
            Credentials.password = tbPassu.Password;
        }

        private void tbEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInput();
            // The sign-up change handlers keep Credentials in step with the fields as the user
            // types.
            Credentials.email = tbEmail.Text;
        }

        private void tbUsernameu_TextChanged(object sender, TextChangedEventArgs e)
        {
            Credentials.username = tbUsernameu.Text;
            CheckInput();
        }

        private void tbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckInput();
        }

        private void tbPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            CheckInput();
        }


        private void btnSendP_Click(object sender, RoutedEventArgs e)
        {
            // The number must be 11 characters starting with '0'. The zero is dropped, so
            // "09121234567" is stored as "9121234567".
            if(tbPhone.Text.Length == 11)
            {
                if (tbPhone.Text[0] == '0')
                    Credentials.phone = tbPhone.Text.Remove(0, 1);
                else
                {
                    Error err = new Error();
                    err.tblMessage.Text = "شماره صحیح نیست!";
                    err.ShowDialog();
                    return;
                }
                try
                {
                    string url = Misc.host + "/non-wordpress/App/credentials/ActiveSMS.php";

                    WebClient client = new WebClient();
                    // The same collection is the client's query string and the posted form, so the
                    // phone number and device ID go in both the URL and the body.
                    client.QueryString.Add("PhoneNo", Credentials.phone);
                    client.QueryString.Add("ssid", Credentials.DeviceID());

                    byte[] response = client.UploadValues(url, "POST", client.QueryString);

                    string reply = System.Text.Encoding.UTF8.GetString(response);

                    // Only the listed replies are errors; any other non-empty reply counts as the
                    // code having been sent.
                    if(reply == "recent!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "شما به تازگی درخواست داده اید. کمی صبر کنید!";
                        err.ShowDialog();
                    }   
                    else if(reply == "phone exists!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "این شماره قبلا ثبت شده است!";
                        err.ShowDialog();
                    }   
                    else if(reply == "failed")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا لطفا مجددا تلاش نمایید!";
                        err.ShowDialog();
                    }
                    else if(reply == "")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا لطفا مجددا تلاش نمایید!";
                        err.ShowDialog();
                    }
                    else
                    {
                        // The device ID is kept as Credentials.ssid for the verification posts
                        // that follow.
                        Credentials.ssid = Credentials.DeviceID();
                        // Moves from the phone step to the code entry step.
                        Sup2.Visibility = Visibility.Collapsed;
                        Sup3.Visibility = Visibility.Visible;
                    }
                    
                }
                catch(Exception ex)
                {
                    Error err = new Error();
                    err.tblMessage.Text = ex.Message;
                    err.ShowDialog();
                }
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = "شماره صحیح نیست!";
                err.ShowDialog();
            }
        }

        private void tbPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            if(tbPhone.Text == "شماره همراه")
            {
                tbPhone.Text = "";
                tbPhone.Opacity = 1;
            }
        }
 
        private void tbPhone_TextInput(object sender, TextCompositionEventArgs e)
        {
            
        }

        private void tbCode_TextInput(object sender, TextCompositionEventArgs e)
        {
            
        }

        private void tbCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbCode.Text == "کد فعال سازی")
            {
                tbCode.Text = "";
                tbCode.Opacity = 1;
            }
        }

        private void btnSendC_Click(object sender, RoutedEventArgs e)
        {
            // Codes must be exactly five characters; anything else is rejected without a request.
            if(tbCode.Text.Length == 5)
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/credentials/VerifySMS.php";

                    WebClient client = new WebClient();
                    client.QueryString.Add("code", tbCode.Text);
                    // The phone posted here is the zero-stripped number stored by btnSendP_Click.
                    client.QueryString.Add("PhoneNo", Credentials.phone);

                    byte[] response = client.UploadValues(url, "POST", client.QueryString);

                    string reply = System.Text.Encoding.UTF8.GetString(response);

                    // "timeout!" returns to the phone step so a new code can be requested,
                    // "wrong!" stays on this step for another try, and "success" moves on to Sup1.
                    // Any reply not listed changes nothing and shows no message.
                    if(reply == "timeout!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد منقضی شده است!";
                        err.ShowDialog();
                        Sup3.Visibility = Visibility.Collapsed;
                        Sup2.Visibility = Visibility.Visible;
                    }
                    else if (reply == "wrong!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد صحیح نیست!";
                        err.ShowDialog();
                    }
                    else if(reply == "success")
                    {
                        Sup3.Visibility = Visibility.Collapsed;
                        Sup1.Visibility = Visibility.Visible;
                    }
                    else if(reply == "First Login!")
                    {
                        // "First Login!" here has no trailing newline, unlike the reply checked in
                        // btnSignIn_Click.
                        GridM.Visibility = Visibility.Collapsed;
                        GridA.Visibility = Visibility.Visible;
                    }
                }
                catch(Exception ex)
                {
                    Error err = new Error();
                    err.tblMessage.Text = ex.Message;
                    err.ShowDialog();
                }
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = "کد صحیح نیست!";
                err.ShowDialog();
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the end of btnSignInS_Click: sign-up becomes visible and the header buttons
            // swap the other way.
            Sin.Visibility = Visibility.Collapsed;
            Sup.Visibility = Visibility.Visible;

            btnUp.Visibility = Visibility.Collapsed;
            btnIn.Visibility = Visibility.Visible;
        }

        private void btnSendP2_Click(object sender, RoutedEventArgs e)
        {
            // Same number rules and server replies as btnSendP_Click. Here "failed" and an empty
            // reply share one branch, and success reveals the code controls in place instead of
            // changing panels.
            if (tbPhone2.Text.Length == 11)
            {
                if (tbPhone2.Text[0] == '0')
                    Credentials.phone = tbPhone2.Text.Remove(0, 1);
                else
                {
                    Error err = new Error();
                    err.tblMessage.Text = "شماره صحیح نیست!";
                    err.ShowDialog();
                    return;
                }
                try
                {
                    string url = Misc.host + "/non-wordpress/App/credentials/ActiveSMS.php";

                    WebClient client = new WebClient();
                    client.QueryString.Add("PhoneNo", Credentials.phone);
                    client.QueryString.Add("ssid", Credentials.DeviceID());

                    byte[] response = client.UploadValues(url, "POST", client.QueryString);

                    string reply = System.Text.Encoding.UTF8.GetString(response);

                    if (reply == "recent!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "شما به تازگی درخواست داده اید. کمی صبر کنید!";
                        err.ShowDialog();
                    }
                    else if (reply == "phone exists!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "این شماره قبلا ثبت شده است!";
                        err.ShowDialog();
                    }
                    else if (reply == "failed" || reply == "")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا لطفا مجددا تلاش نمایید!";
                        err.ShowDialog();
                    }
                    else
                    {
                        Credentials.ssid = Credentials.DeviceID();
                        // Locking the phone box keeps the shown number equal to Credentials.phone,
                        // the number the code was sent to.
                        tbPhone2.IsReadOnly = true;
                        btnSendP2.Visibility = Visibility.Collapsed;
                        tbCode2.Visibility = Visibility.Visible;
                        btnSendC2.Visibility = Visibility.Visible;
                        border1.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Error err = new Error();
                    err.tblMessage.Text = ex.Message;
                    err.ShowDialog();
                }
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = "شماره صحیح نیست!";
                err.ShowDialog();
            }
        }

        private void btnSendC2_Click(object sender, RoutedEventArgs e)
        {
            if (tbCode2.Text.Length == 5)
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/credentials/VerifySMS2.php";

                    WebClient client = new WebClient();
                    // The name and password come from the earlier sign-in attempt, because
                    // btnSignIn_Click stored them in Credentials.
                    // The fields go in the form body alone, so the password stays out of the URL.
                    NameValueCollection values = new NameValueCollection();
                    values.Add("loginUser", Credentials.username);
                    values.Add("loginPass", Credentials.password);
                    values.Add("code", tbCode2.Text);
                    values.Add("PhoneNo", Credentials.phone);
                    values.Add("ssid", Credentials.ssid);

                    byte[] response = client.UploadValues(url, "POST", values);

                    string reply = System.Text.Encoding.UTF8.GetString(response);

                    // "timeout!" restores the controls to their state before btnSendP2_Click, so a
                    // new code can be requested.
                    if (reply == "timeout!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد منقضی شده است!";
                        err.ShowDialog();
                        tbPhone2.IsReadOnly = false;
                        border1.Visibility = Visibility.Collapsed;
                        btnSendP2.Visibility = Visibility.Visible;
                        tbCode2.Visibility = Visibility.Collapsed;
                        btnSendC2.Visibility = Visibility.Collapsed;
                    }
                    else if (reply == "wrong!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد صحیح نیست!";
                        err.ShowDialog();
                    }
                    else if (reply == "First Login Failed")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا!";
                        err.ShowDialog();
                    }
                    else if (reply == "" || reply == null)
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا!";
                        err.ShowDialog();
                    }
                    else
                    {
                        // Any other non-empty reply is taken as the session token, saved to the
                        // registry, and the window closes signed in.
                        Credentials._token = reply;
                        Credentials.WriteToRegistry();
                        LoginValid();
                    }
                }
                catch (Exception ex)
                {
                    Error err = new Error();
                    err.tblMessage.Text = ex.Message;
                    err.ShowDialog();
                }
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = "کد صحیح نیست!";
                err.ShowDialog();
            }
        }


        private void NewSystem()
        {
            // aPhone needs at least six characters for these Substring calls, which run before the
            // try. For "9121234567" the message shows "4567****91": the characters from index 6
            // on, four stars, then the first two.
            string firstTwo = aPhone.Substring(0, 2);
            string maskedPhone = aPhone.Substring(6, aPhone.Length-6) + "****" + firstTwo;

            try
            {
                string url = Misc.host + "/non-wordpress/App/credentials/ActiveSMS.php";

                WebClient client = new WebClient();
                client.QueryString.Add("PhoneNo", aPhone);
                client.QueryString.Add("ssid", Credentials.DeviceID());

                byte[] response = client.UploadValues(url, "POST", client.QueryString);

                string reply = System.Text.Encoding.UTF8.GetString(response);

                // Errors are shown as numbered codes. An empty reply has no branch of its own and
                // counts as sent.
                if (reply == "recent!")
                {
                    Error err = new Error();
                    err.tblMessage.Text = "خطای 10015";
                    err.ShowDialog();
                }
                else if (reply == "phone exists!")
                {
                    Error err = new Error();
                    err.tblMessage.Text = "خطای 10014";
                    err.ShowDialog();
                }
                else if (reply == "failed")
                {
                    Error err = new Error();
                    err.tblMessage.Text = "خطای 10013";
                    err.ShowDialog();
                }
                else
                {
                    Credentials.ssid = Credentials.DeviceID();
                    // Credentials.phone takes the server-supplied number as it is, for
                    // btnSendC3_Click to post.
                    Credentials.phone = aPhone;
                    tbPhoneFilter.Text = "کد فعال سازی به شماره " + maskedPhone + " ارسال شد.";
                    // GridS, holding the code entry for this path, replaces the main sign-in grid.
                    GridS.Visibility = Visibility.Visible;
                    GridM.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Error err = new Error();
                err.tblMessage.Text = ex.Message;
                err.ShowDialog();
            }
        }

        private void tbCode3_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbCode3.Text == "کد فعال سازی")
            {
                tbCode3.Text = "";
                tbCode3.Opacity = 1;
            }
        }

        private void tbCode2_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbCode2.Text == "کد فعال سازی")
            {
                tbCode2.Text = "";
                tbCode2.Opacity = 1;
            }
        }

        private void tbPhone2_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbPhone2.Text == "شماره همراه")
            {
                tbPhone2.Text = "";
                tbPhone2.Opacity = 1;
            }
        }

        private void btnSendC3_Click(object sender, RoutedEventArgs e)
        {
            // Checks the code sent by NewSystem. It posts the name and password stored by
            // btnSignIn_Click together with the phone and ssid stored by NewSystem, and handles
            // replies like btnSendC2_Click except on timeout.
            if (tbCode3.Text.Length == 5)
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/credentials/VerifySMS3.php";

                    WebClient client = new WebClient();
                    // The fields go in the form body alone, so the password stays out of the URL.
                    NameValueCollection values = new NameValueCollection();
                    values.Add("loginUser", Credentials.username);
                    values.Add("loginPass", Credentials.password);
                    values.Add("code", tbCode3.Text);
                    values.Add("PhoneNo", Credentials.phone);
                    values.Add("ssid", Credentials.ssid);

                    byte[] response = client.UploadValues(url, "POST", values);

                    string reply = System.Text.Encoding.UTF8.GetString(response);

                    if (reply == "timeout!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد منقضی شده است!";
                        err.ShowDialog();
                        // Back to sign-in, where signing in again sends a new code.
                        GridS.Visibility = Visibility.Collapsed;
                        GridM.Visibility = Visibility.Visible;
                    }
                    else if (reply == "wrong!")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "کد صحیح نیست!";
                        err.ShowDialog();
                    }
                    else if (reply == "First Login Failed")
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا!";
                        err.ShowDialog();
                    }
                    else if (reply == "" || reply == null)
                    {
                        Error err = new Error();
                        err.tblMessage.Text = "خطا!";
                        err.ShowDialog();
                    }
                    else
                    {
                        // A non-empty reply not listed above is the session token; it is saved
                        // before LoginValid closes the window.
                        Credentials._token = reply;
                        Credentials.WriteToRegistry();
                        LoginValid();
                    }
                }
                catch (Exception ex)
                {
                    Error err = new Error();
                    err.tblMessage.Text = ex.Message;
                    err.ShowDialog();
                }
            }
            else
            {
                Error err = new Error();
                err.tblMessage.Text = "کد صحیح نیست!";
                err.ShowDialog();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute URI goes to Process.Start, and the event is marked handled so
            // the window does not try to navigate to it.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        private void LoginValid()
        {
            // loggedIn must be set before Close, because Close raises Window_Closing, which shuts
            // the application down while it is false.
            Credentials.loggedIn = true;
            this.Close();
        }
    }
}
