/*
 * Drives a card control that shows one request, either as an empty form the user fills and
 * submits, or as a read-only view of a stored request whose status string paints a four-step
 * progress display. The public request field is the shared state: callers fill it and then call
 * SetReq, btnAccept_Click writes id and req after a successful submit, and btnCancel_Click checks
 * whether req is null to tell an unsaved card from a stored one. Submit, cancel and update each
 * POST the token and form values to a PHP endpoint under Misc.host, read a plain-text reply, hide
 * their buttons during the call and restore them on failure. A discarded or deleted card removes
 * itself from its parent StackPanel.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for RequestT.xaml
    /// </summary>
    public partial class RequestT : UserControl
    {
        /// <summary>
        /// Starts as an empty Request whose req is null. Once a submit succeeds, id and req are
        /// filled in, and btnCancel_Click then deletes the request on the server instead of only
        /// removing the card.
        /// </summary>
        public Request request = new Request();
        public RequestT()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Clears the placeholder prompt the first time the box gets focus and switches to the
        /// typing style. Text the user has typed stays untouched, because it no longer matches the
        /// prompt exactly.
        /// </summary>
        private void tbxReq_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxReq == null)
                return;

            // The comparison is exact, including the newline and leading space. btnAccept_Click
            // checks the same string to reject an untouched form.
            if (tbxReq.Text == "متن درخواست خود را اینجا بنویسید\n (برای مثال: 4 تا گیم تایم اروپا برای فروش)")
            {
                tbxReq.Foreground = Brushes.White;
                tbxReq.TextAlignment = TextAlignment.Left;
                tbxReq.VerticalContentAlignment = VerticalAlignment.Top;
                tbxReq.Text = "";
            }
        }
        /// <summary>
        /// Turns the card into a read-only view of request and paints the steps for its status, so
        /// request must be filled first. Each branch sets its own date, reply, buttons and step
        /// colours. A status that matches no branch leaves only the shared fields set here: no
        /// date, no steps and the waiting message.
        /// </summary>
        public void SetReq()
        {
            tbxReq.Text = request.req;
            tbxReq.IsReadOnly = true;
            comboBox_type.IsEnabled = false;
            comboBox_type.Text = request.title;
            tbxReq.TextAlignment = TextAlignment.Left;
            tbxReq.VerticalContentAlignment = VerticalAlignment.Top;
            tbxReq.Foreground = Brushes.White;
            // Default message. New keeps it, and every other recognised status replaces it.
            tbStatus.Text = "لطفا کمی صبر کنید";
            tblid.Text = request.id.ToString();

            // Statuses are compared exactly and case-sensitively. Green marks a finished step,
            // dark orange the current step and red a rejected one. For New, step 1 is done and
            // step 2 is pending.
            if (request.status == "New")
            {
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.DarkOrange;
                elpStep2.Opacity = 1;
                ttSecond.Content = "لطفا منتظر پاسخ پشتیبانی بمانید";
            }
            else if (request.status == "Reject1")
            {
                // Reject1 turns step 2 red, shows the support reply and asks the user to delete
                // and resubmit. For this status btnCancel_Click deletes without asking for
                // confirmation.
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                tblRep.Text = request.rep;
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.Red;
                elpStep2.Opacity = 1;
                ttSecond.Content = "درخواست نامعتبر";
                tbStatus.Text = "درخواست شما ناقص است. لطفا این درخواست را حذف و درخواست جدید بسازید";
            }
            else if (request.status == "Answered")
            {
                // Answered is the only status that shows btnUpdate, which the user clicks to
                // confirm through btnUpdate_Click. The price is formatted with N0, so 1500000
                // shows as 1,500,000 under a culture that groups with commas.
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                tblRep.Text = request.rep;
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Visible;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.Green;
                elpStep2.Opacity = 1;
                elpStep3.Fill = Brushes.DarkOrange;
                elpStep3.Opacity = 1;
                ttThird.Content = "تحویل کد";
                ttSecond.Content = "پاسخ داده شد";
                tbPrice.Text = request.price.ToString("N0");
                SpPrice.Visibility = Visibility.Visible;
                tbStatus.Text = "تمامی اموری که پشتیبانی به آن اشاره کرده را انجام داده و روی تایید کلیک کنید";
            }
            else if (request.status == "Check")
            {
                // Check paints the same state that btnUpdate_Click paints after a successful
                // update: steps 1 to 3 green and step 4 waiting.
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                tblRep.Text = request.rep;
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.Green;
                elpStep2.Opacity = 1;
                elpStep3.Fill = Brushes.Green;
                elpStep3.Opacity = 1;
                ttThird.Content = "تایید شما";
                ttSecond.Content = "پاسخ داده شد";
                elpStep4.Opacity = 1;
                elpStep4.Fill = Brushes.DarkOrange;
                ttFourth.Content = "در انتظار تایید";
                tbPrice.Text = request.price.ToString("N0");
                SpPrice.Visibility = Visibility.Visible;
                tbStatus.Text = "منتظر تایید نهایی بمانید";
            }
            else if (request.status == "Reject2")
            {
                // Reject2 shows step 4 red and no price. It makes btnCancel visible so the
                // rejected request can be deleted without a confirmation prompt.
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                tblRep.Text = request.rep;
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.Green;
                elpStep2.Opacity = 1;
                elpStep3.Fill = Brushes.Green;
                elpStep3.Opacity = 1;
                ttThird.Content = "تایید شما";
                ttSecond.Content = "پاسخ داده شد";
                elpStep4.Opacity = 1;
                elpStep4.Fill = Brushes.Red;
                ttFourth.Content = "رد شد";
                tbStatus.Text = "متاسفانه پشتیبانی موافقت نکرد. در صورتی که فکر میکنید اشتباهی شده است با پشتیبانی تماس بگیرید";
            }
            else if (request.status == "Complete")
            {
                // Complete shows all four steps and the status text in green. btnCancel is also
                // shown here, and because Complete is not a reject status, cancelling asks for
                // confirmation first.
                DateAdded.Text = UnixTimeStampToPTime(request.time);
                tblRep.Text = request.rep;
                btnAccept.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;

                elpStep1.Fill = Brushes.Green;
                ttFirst.Content = "ارسال شده";
                elpStep2.Fill = Brushes.Green;
                elpStep2.Opacity = 1;
                elpStep3.Fill = Brushes.Green;
                elpStep3.Opacity = 1;
                ttThird.Content = "تایید شما";
                ttSecond.Content = "پاسخ داده شد";
                elpStep4.Opacity = 1;
                elpStep4.Fill = Brushes.Green;
                ttFourth.Content = "تایید نهایی کامل شد";
                tbStatus.Text = "تمامی عملیات ها با موفقیت تایید شد. از همکاری شما سپاسگذاریم";
                tbStatus.Foreground = Brushes.Green;
            }
        }

        /// <summary>
        /// Submits a new request. It refuses while the type still shows the combo's prompt text or
        /// the body is empty or still the placeholder. The values are copied into locals on the UI
        /// thread, and the upload then runs through Task.Run so the window stays responsive while
        /// it waits.
        /// </summary>
        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (comboBox_type.Text == "نوع درخواست" || tbxReq.Text == "متن درخواست خود را اینجا بنویسید\n (برای مثال: 4 تا گیم تایم اروپا برای فروش)" || tbxReq.Text == "")
            {
                TempUI.Error err = new TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
            }
            else
            {
                try
                {
                    // Hiding both buttons during the upload keeps the same request from being sent
                    // twice.
                    btnAccept.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;
                    // Starts empty so that a reply that never arrives counts as a failure. An
                    // exception inside Task.Run is rethrown by await and reaches the catch below.
                    string response = "";
                    string title = comboBox_type.Text;
                    string req = tbxReq.Text;
                    await Task.Run(() =>
                    {
                        // The fields go into webClient.QueryString, and that same collection is
                        // passed to UploadValues as the POST form body.
                        var API_URL = Misc.host + "/non-wordpress/App/AddRequest.php";
                        WebClient webClient = new WebClient();
                        webClient.QueryString.Add("token", Credentials._token);
                        webClient.QueryString.Add("title", title);
                        webClient.QueryString.Add("req", req);
                        byte[] data = webClient.UploadValues(API_URL, "POST", webClient.QueryString);
                        response = Encoding.UTF8.GetString(data);
                    });
                    // A successful reply is the new id as text, and "0" or an empty reply means
                    // failure. A reply that is not a number makes Convert.ToInt32 throw, which
                    // shows the connection-error dialog.
                    if (response != "0" && response != "")
                    {
                        request.id = Convert.ToInt32(response);
                        // The card now stands for a stored request, so cancel deletes it there.
                        request.req = req;
                        elpStep1.Fill = Brushes.Green;
                        ttFirst.Content = "ارسال شده";
                        elpStep2.Fill = Brushes.DarkOrange;
                        elpStep2.Opacity = 1;
                        ttSecond.Content = "در انتظار پاسخ";

                        // Locks the form so the submitted text cannot change. btnAccept stays
                        // hidden, which leaves cancel as the only action on the card.
                        tbxReq.IsReadOnly = true;
                        comboBox_type.IsEnabled = false;
                        TempUI.Error err = new TempUI.Error();
                        // Success reuses the Error dialog with the success image swapped in.
                        err.img.Source = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                        err.tblMessage.Text = "درخواست شما ثبت شد. همکاران ما درخواست را بررسی و پاسخ را به شما اعلام خواهند کرد.";
                        err.ShowDialog();
                        btnCancel.Visibility = Visibility.Visible;
                        tbStatus.Text = "لطفا منتظر پاسخ پشتیبانی بمانید";
                    }
                    else
                    {
                        TempUI.Error err = new TempUI.Error();
                        err.tblMessage.Text = "خطا! لطفا با پشتیبانی تماس بگیرید";
                        err.ShowDialog();
                        // On a refused submit both buttons come back so the user can retry or
                        // discard.
                        btnAccept.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception)
                {
                    TempUI.Error err = new TempUI.Error();
                    err.tblMessage.Text = "خطا در برقراری ارتباط با سرور";
                    err.ShowDialog();
                    btnAccept.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Converts Unix seconds to Iran time and formats it with the Persian calendar as
        /// year/month/day hour:minute, with no zero padding. For example, 0 is 1970-01-01 00:00
        /// UTC, which is 03:30 in Iran and day 11 of month 10 of year 1348, so the result is
        /// "1348/10/11 3:30".
        /// </summary>
        public string UnixTimeStampToPTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            // This is a Windows time-zone id. FindSystemTimeZoneById throws if the system lacks
            // it, and the exception propagates into SetReq.
            TimeZoneInfo iranTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Iran Standard Time");
            DateTime iranTime = TimeZoneInfo.ConvertTime(dtDateTime, iranTimeZone);

            PersianCalendar pc = new PersianCalendar();
            return
              String.Format("{0}/{1}/{2} {3}:{4}",
              pc.GetYear(iranTime),
              pc.GetMonth(iranTime),
              pc.GetDayOfMonth(iranTime),
              pc.GetHour(iranTime),
              pc.GetMinute(iranTime));
        }

        /// <summary>
        /// A card whose request.req is still null was never saved, so it is only removed from its
        /// parent. For a stored request, Reject1 and Reject2 delete at once, while other statuses
        /// ask the user first. Deletion POSTs the token and id to DeleteReq.php on the UI thread
        /// and removes the card only when the reply is exactly "1".
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Both removal paths assume the card sits directly inside a StackPanel.
            if (request.req == null)
            {
                ((StackPanel)this.Parent).Children.Remove(this);
            }
            else
            {
                if (request.status == "Reject1" || request.status == "Reject2")
                {
                    try
                    {
                        // On failure only btnCancel is shown again, because btnAccept does not
                        // apply to a stored request.
                        btnAccept.Visibility = Visibility.Hidden;
                        btnCancel.Visibility = Visibility.Hidden;
                        var API_URL = Misc.host + "/non-wordpress/App/DeleteReq.php";
                        WebClient webClient = new WebClient();
                        webClient.QueryString.Add("token", Credentials._token);
                        webClient.QueryString.Add("id", request.id.ToString());
                        byte[] data = webClient.UploadValues(API_URL, "POST", webClient.QueryString);
                        string response = Encoding.UTF8.GetString(data);
                        if (response == "1")
                        {
                            (this.Parent as StackPanel).Children.Remove(this);
                        }
                        else
                        {
                            TempUI.Error err = new TempUI.Error();
                            err.tblMessage.Text = "خطا! لطفا با پشتیبانی تماس بگیرید";
                            err.ShowDialog();
                            btnCancel.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception)
                    {
                        TempUI.Error err = new TempUI.Error();
                        err.tblMessage.Text = "خطا در برقراری ارتباط با سرور";
                        err.ShowDialog();
                        btnCancel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Any answer other than Yes leaves the card and the server request untouched.
                    MessageBoxResult result = MessageBox.Show("آیا صرف نظر میکنید؟", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        try
                        {
                            btnAccept.Visibility = Visibility.Hidden;
                            btnCancel.Visibility = Visibility.Hidden;
                            var API_URL = Misc.host + "/non-wordpress/App/DeleteReq.php";
                            WebClient webClient = new WebClient();
                            webClient.QueryString.Add("token", Credentials._token);
                            webClient.QueryString.Add("id", request.id.ToString());
                            byte[] data = webClient.UploadValues(API_URL, "POST", webClient.QueryString);
                            string response = Encoding.UTF8.GetString(data);
                            if (response == "1")
                            {
                                (this.Parent as StackPanel).Children.Remove(this);
                            }
                            else
                            {
                                TempUI.Error err = new TempUI.Error();
                                err.tblMessage.Text = "خطا! لطفا با پشتیبانی تماس بگیرید";
                                err.ShowDialog();
                                btnCancel.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception)
                        {
                            TempUI.Error err = new TempUI.Error();
                            err.tblMessage.Text = "خطا در برقراری ارتباط با سرور";
                            err.ShowDialog();
                            btnCancel.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells the server that the user has done what support asked; the button is visible only
        /// for Answered. A reply of "1" paints the same state as SetReq's Check branch.
        /// request.status is not changed, so a later cancel still follows the confirmation path.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnUpdate.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
                var API_URL = Misc.host + "/non-wordpress/App/UpdateReq.php";
                WebClient webClient = new WebClient();
                webClient.QueryString.Add("token", Credentials._token);
                webClient.QueryString.Add("id", request.id.ToString());
                byte[] data = webClient.UploadValues(API_URL, "POST", webClient.QueryString);
                string response = Encoding.UTF8.GetString(data);
                // Any reply other than exactly "1" is treated as a refusal, and btnUpdate and
                // btnCancel come back so the user can retry.
                if (response == "1")
                {
                    btnAccept.Visibility = Visibility.Hidden;
                    btnUpdate.Visibility = Visibility.Hidden;

                    elpStep1.Fill = Brushes.Green;
                    ttFirst.Content = "ارسال شده";
                    elpStep2.Fill = Brushes.Green;
                    elpStep2.Opacity = 1;
                    elpStep3.Fill = Brushes.Green;
                    elpStep3.Opacity = 1;
                    ttThird.Content = "تایید شما";
                    ttSecond.Content = "پاسخ داده شد";
                    elpStep4.Opacity = 1;
                    elpStep4.Fill = Brushes.DarkOrange;
                    ttFourth.Content = "در انتظار تایید";
                    tbPrice.Text = request.price.ToString("N0");
                    SpPrice.Visibility = Visibility.Visible;
                    tbStatus.Text = "منتظر تایید نهایی بمانید";
                }
                else
                {
                    TempUI.Error err = new TempUI.Error();
                    err.tblMessage.Text = "خطا! لطفا با پشتیبانی تماس بگیرید";
                    err.ShowDialog();
                    btnUpdate.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
                TempUI.Error err = new TempUI.Error();
                err.tblMessage.Text = "خطا در برقراری ارتباط با سرور";
                err.ShowDialog();
                btnUpdate.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
