/*
 * Runs one quick sell, held in qs, from open to finish. SetQuickSell fills the labels and starts
 * polling every 5 seconds, plus a countdown when a time is shown. Each poll either ends the window
 * on approval ("1") or failure ("-1"), or shows new chat lines and refreshes qs. The user can
 * chat, and can upload files picked into Misc.currentFiles, which then moves the sale to status
 * "Check". Closing before the sale is done asks for confirmation and posts status "Canceled".
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using pellevel.TempUI;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for Quick.xaml
    /// </summary>
    public partial class Quick : Window
    {
        /// <summary>
        /// Stays true until the first poll that returns chat, so messages already present when the
        /// window opens raise no popup.
        /// </summary>
        bool firstchat = true;
        /// <summary>
        /// Set once the sale ends here (submitted, approved or failed), so closing skips the cancel
        /// prompt and the cancel request.
        /// </summary>
        private bool isDone = false;
        private bool isTimerOn = false;
        /// <summary>
        /// pollTimer polls chat and offer status every 5 seconds, and countdownTimer drives
        /// the one-second countdown.
        /// </summary>
        private DispatcherTimer pollTimer = new DispatcherTimer();
        private DispatcherTimer countdownTimer = new DispatcherTimer();
        /// <summary>
        /// The caller sets this before calling SetQuickSell, and each chat poll replaces it with
        /// the server's copy.
        /// </summary>
        public QuickSell qs = new QuickSell();
        /// <summary>
        /// Ids of messages already shown, including the user's own sent messages, so polls never
        /// add a bubble twice.
        /// </summary>
        int[] GotChats = new int[0];

        /// <summary>
        /// currentFiles is shared static state, so it is emptied here to keep earlier picks out of
        /// this upload.
        /// </summary>
        public Quick()
        {
            InitializeComponent();
            Misc.currentFiles = new string[0];
            Misc.timer = false;
        }

        /// <summary>
        /// Empty text sends nothing.
        /// </summary>
        private async void btnSend_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (tbxChat.Text == "")
            {
                return;
            }
            await GoChat();
        }

        /// <summary>
        /// Shows the user's bubble at once, then posts the text and records the id the server
        /// returns.
        /// </summary>
        private async Task GoChat()
        {
            // Polling pauses during the send, so a poll cannot show the server's copy of this
            // message before its id is in GotChats.
            if (pollTimer.IsEnabled)
            {
                pollTimer.Stop();
            }
            pellevel.TempUI.ChatMessage message = new pellevel.TempUI.ChatMessage();
            message.tbxMessage.Text = tbxChat.Text;
            message.tblSender.Text = Credentials.username;
            // Grows 28 units per full 27 characters, by integer division; for example, 60
            // characters give 78 + 2 * 28 = 134.
            message.Height = 78 + ((tbxChat.Text.Length / 27) * 28);
            tbxChat.Text = "";
            spChat.Children.Add(message);

            // The text is read here on the UI thread because the background task below cannot
            // touch WPF controls.
            string msg = message.tbxMessage.Text;
            string Response = "0";

            await Task.Run(() =>
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/SendMessage.php";
                    WebClient client = new WebClient();
                    client.QueryString.Add("token", Credentials._token);
                    client.QueryString.Add("message", msg);
                    client.QueryString.Add("isOffer", "0");
                    // subid carries the quick sell id so the message joins this sale's chat.
                    client.QueryString.Add("subid", qs.id.ToString());
                    byte[] result = client.UploadValues(url, "POST", client.QueryString);
                    Response = Encoding.UTF8.GetString(result);
                }
                catch (Exception)
                {
                    // A failed send keeps Response "0".
                }
                return;
            });
            // The server replies with the new message id; "0", or a reply that is not a number,
            // leaves the status unmarked.
            int id;
            if (int.TryParse(Response, out id) && id != 0)
            {
                message.tblMessageStatus.Text = "Sent";
            }
            // A failed send still records id 0 in GotChats and on the bubble.
            message.id = id;
            if (GotChats == null)
            {
                GotChats = new int[1];
                GotChats[0] = id;
            }
            else
            {
                GotChats = GotChats.Concat(new[] { id }).ToArray();
            }
            if (!pollTimer.IsEnabled)
            {
                pollTimer.Start();
            }
        }

        private async Task SendMessage(string message, int id)
        {
            await Chat.SendChat(message, id, true);
        }

        /// <summary>
        /// Every close that goes ahead stops both timers and restores Misc.timer.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isDone)
            {
                // Answering No cancels the close and leaves the sale running.
                if (MessageBox.Show("آیا صرف نظر میکنید؟", "Warning", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // The status request below is synchronous, so the window waits for the server
                    // before it closes.
                    pollTimer.Tick -= pollTimer_Tick;
                    pollTimer.Stop();
                    countdownTimer.Tick -= countdownTimer_Tick;
                    countdownTimer.Stop();
                    try
                    {
                        string url = Misc.host + "/non-wordpress/App/ChangeQuickSellStatus.php";
                        WebClient client = new WebClient();
                        client.QueryString.Add("token", Credentials._token);
                        client.QueryString.Add("id", qs.id.ToString());
                        client.QueryString.Add("status", "Canceled");
                        client.UploadValues(url, "POST", client.QueryString);
                    }
                    catch (Exception)
                    {
                        // The window still closes; the quick sell stays active on the server, and
                        // the next load opens it again.
                        new Error { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                    }
                }
            }
            // Also reached when isDone is true. Unhooking Tick keeps timers from firing after the
            // window is gone.
            pollTimer.Tick -= pollTimer_Tick;
            pollTimer.Stop();
            countdownTimer.Tick -= countdownTimer_Tick;
            countdownTimer.Stop();
            Misc.timer = true;
        }

        /// <summary>
        /// Enter sends the message, and the key is marked handled after the send completes.
        /// </summary>
        private async void tbxChat_KeyDown(object sender, KeyEventArgs e)
        {
            if (tbxChat.Text == "")
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                await GoChat();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uploads every chosen file, then asks the server to move the sale to status "Check".
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // At least one file is required; the constructor guarantees currentFiles is an array.
            if (Misc.currentFiles.Length < 1)
            {
                new Error { tblMessage = { Text = "شما هیچ فایلی برای آپلود انتخاب نکرده اید!" } }.ShowDialog();
                return;
            }
            // The button stays hidden until a failure, so the upload cannot be started twice at
            // once.
            btnOk.Visibility = Visibility.Hidden;
            tblWait.Visibility = Visibility.Visible;
            // Works on the array as it is now; AddFile and RemoveFromFiles replace the array
            // rather than change it.
            string[] files = Misc.currentFiles;
            try
            {
                string Response = "";
                // Files are uploaded one at a time, and the first one that fails stops the rest, so
                // Response is "success" only when every file was stored.
                foreach (var item in files)
                {
                    await Task.Run(() =>
                    {
                        System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
                        values.Add("token", Credentials._token);
                        values.Add("subid", qs.id.ToString());
                        string url = Misc.host + "/non-wordpress/App/UploadFileQ.php";
                        // Token and sale id travel in the query string, while the file itself is
                        // the request body.
                        WebClient client = new WebClient { QueryString = values };
                        byte[] result = client.UploadFile(url, item);
                        Response = Encoding.UTF8.GetString(result);
                        return;
                    });
                    if (Response != "success")
                    {
                        break;
                    }
                }
                if (Response == "success")
                {
                    string url = Misc.host + "/non-wordpress/App/ChangeQuickSellStatus.php";
                    WebClient client = new WebClient();
                    client.QueryString.Add("token", Credentials._token);
                    client.QueryString.Add("id", qs.id.ToString());
                    client.QueryString.Add("status", "Check");
                    byte[] result = client.UploadValues(url, "POST", client.QueryString);
                    string response = Encoding.UTF8.GetString(result);
                    // "1" means the status changed. Any other reply shows an error and brings the
                    // button back for another try.
                    if (response == "1")
                    {
                        pellevel.TempUI.Error error = new Error();
                        error.img.Source = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                        error.tblMessage.Text = "فروش شما ثبت گردید و در وضعیت بررسی توسط کارشناس قرار گرفت و ممکن است تا چند ساعت طول بکشد.";

                        // isDone is set before the dialog, so the Close below skips the cancel
                        // prompt.
                        pollTimer.Stop();
                        Hide();
                        isDone = true;
                        error.ShowDialog();
                        Close();
                    }
                    else
                    {
                        new Error { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                        tblWait.Visibility = Visibility.Hidden;
                        btnOk.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    new Error { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                    tblWait.Visibility = Visibility.Hidden;
                    btnOk.Visibility = Visibility.Visible;
                }

            }
            catch (Exception)
            {
                new Error { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                tblWait.Visibility = Visibility.Hidden;
                btnOk.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Lets the user pick one file, checks its size and lists it at the top of spFiles.
        /// </summary>
        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "انتخاب فایل",
                CheckFileExists = true,
                CheckPathExists = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true
            };
            if (openFileDialog.ShowDialog() == true)
            {
                System.IO.FileInfo file = new System.IO.FileInfo(openFileDialog.FileName);
                // 26214400 bytes is 25 * 1024 * 1024, the 25 MB limit the error names.
                if (file.Length > 26214400)
                {
                    new Error { tblMessage = { Text = "حجم فایل باید کمتر از 25 مگابایت باشد!" } }.ShowDialog();
                    return;
                }
                FileT fileT = new FileT();
                fileT.filename = openFileDialog.FileName;
                // The full path goes into Misc.currentFiles for btnOk_Click, while the list shows
                // only the file name.
                Misc.AddFile(fileT.filename);
                fileT.tblFileName.Text = openFileDialog.SafeFileName;
                spFiles.Children.Insert(0, fileT);
            }
        }

        /// <summary>
        /// Fills the labels from qs and starts the timers.
        /// </summary>
        public void SetQuickSell()
        {
            if (qs.character_name != null)
            {
                tblCharacter.Text = qs.character_name.ToString();
            }
            else
            {
                // A missing character name shows as "0".
                tblCharacter.Text = "0";
            }
            // N0 adds group separators with no decimals, so 1500000 shows as "1,500,000" in an
            // English culture.
            tblGold.Text = qs.amount.ToString("N0");
            tblPrice.Text = Convert.ToInt32(qs.price).ToString("N0");
            tblServer.Text = qs.region + " - " + qs.server + " - " + qs.faction;
            tblMethod.Text = qs.method;
            // The IsEnabled check keeps a second call from attaching pollTimer_Tick twice while
            // polling runs.
            if (!pollTimer.IsEnabled)
            {
                pollTimer.Tick += pollTimer_Tick;
                pollTimer.Interval = new TimeSpan(0, 0, 5);
                pollTimer.Start();
            }
            // The countdown runs only when the time label holds something other than the "--:--"
            // placeholder.
            if (tblTime.Text != "--:--")
            {
                countdownTimer.Tick += countdownTimer_Tick;
                countdownTimer.Interval = new TimeSpan(0, 0, 1);
                countdownTimer.Start();
            }
        }

        /// <summary>
        /// Seconds left on the countdown. 900 starts it at 15:00, and the first tick shows 14:59.
        /// </summary>
        private int remainingTime = 900;

        /// <summary>
        /// Asks the server for the sale's state and chat, then handles one of three outcomes:
        /// approved, failed, or ongoing chat.
        /// </summary>
        async void pollTimer_Tick(object sender, EventArgs e)
        {
            // The timer stops during each request, so a slow reply never overlaps the next tick.
            // Only the chat and error branches restart it.
            pollTimer.Stop();
            string Response = "";
            bool success = false;

            await Task.Run(() =>
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/GetChatQ2.php";
                    WebClient client = new WebClient();
                    client.QueryString.Add("token", Credentials._token);
                    // order_id carries the quick sell id.
                    client.QueryString.Add("order_id", qs.id.ToString());
                    byte[] result = client.UploadValues(url, "POST", client.QueryString);
                    Response = Encoding.UTF8.GetString(result);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                    return;
                }
                return;
            });

            if (success)
            {
                // "1" means support approved the gold transfer; the window closes and polling
                // stays stopped.
                if (Response == "1")
                {
                    pellevel.TempUI.Error error = new Error();
                    error.img.Source = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                    error.tblMessage.Text = "انتقال گلد توسط تیم پشتیبانی تایید شد.";
                    Hide();
                    pollTimer.Stop();
                    isDone = true;
                    error.ShowDialog();
                    Close();
                }
                else if (Response == "-1")
                {
                    pollTimer.Stop();
                    pollTimer.Tick -= pollTimer_Tick;
                    pellevel.TempUI.Error error = new Error();
                    error.tblMessage.Text = "متاسفانه شما موفق به انجام این آفر نشدید!";
                    Hide();
                    pollTimer.Stop();
                    isDone = true;
                    error.ShowDialog();
                    Close();
                }
                else
                {
                    // parts[0] holds the chat array and parts[1] a QuickSell array. Its first
                    // entry replaces qs, so amount and price follow server-side changes.
                    string[] parts = Response.Split(new char[] { '%' }, 2);
                    Chat[] chats = new Chat[0];
                    try
                    {
                        qs = JsonConvert.DeserializeObject<QuickSell[]>(parts[1])[0];
                        // A literal JSON null keeps the empty array, so the loop below still runs.
                        chats = JsonConvert.DeserializeObject<Chat[]>(parts[0]) ?? chats;
                    }
                    catch (Exception)
                    {
                        // An empty or unreadable reply changes nothing, and the next poll tries
                        // again.
                    }
                    tblGold.Text = qs.amount.ToString("N0");
                    tblPrice.Text = Convert.ToInt32(qs.price).ToString("N0");
                    // A successful poll shows the chat input again after an earlier failed poll
                    // hid it.
                    tbxChat.Visibility = Visibility.Visible;
                    btnSend.Visibility = Visibility.Visible;
                    foreach (var item in chats)
                    {
                        // Messages already in GotChats are skipped, and each new id is recorded as
                        // it is shown.
                        if (GotChats.Contains(item.id))
                        {

                        }
                        else
                        {
                            pellevel.TempUI.ChatMessage message = new pellevel.TempUI.ChatMessage();
                            message.tblMessageStatus.Visibility = Visibility.Hidden;
                            message.tblSender.Text = item.sender;
                            message.tbxMessage.Text = item.message;
                            message.Height = 78 + ((message.tbxMessage.Text.Length / 27) * 28);
                            GotChats = GotChats.Concat(new[] { item.id }).ToArray();
                            // Messages from "PelleVel" sit on the left in dark blue with white
                            // text; all others keep the bubble's own look.
                            if (item.sender == "PelleVel")
                            {
                                message.GridMain.HorizontalAlignment = HorizontalAlignment.Left;
                                message.chatBG.Color = Colors.DarkBlue;
                                message.tbxMessage.Foreground = Brushes.White;
                                message.tblSender.Foreground = Brushes.White;
                                // A popup appears only when notifications are on, the first chat
                                // poll is over and the chat box has no focus.
                                if (Misc.Notify && !firstchat && !tbxChat.IsFocused)
                                {
                                    try
                                    {
                                        PopUp popup = new PopUp();
                                        popup.tbltitle.Text = "PelleVel";
                                        popup.tblNotif.Text = item.message;
                                        popup.Show();
                                    }
                                    catch (Exception)
                                    {
                                        new Error { tblMessage = { Text = "خطا مهم پا پشتیبانی تماس بگیرید!!" } }.ShowDialog();
                                        // If the popup cannot be created or shown, the error
                                        // dialog appears and the app shuts down.
                                        Application.Current.Shutdown();
                                    }

                                }
                            }
                            spChat.Children.Insert(spChat.Children.Count, message);
                            // Scrolls to the bottom so the newest message is in view.
                            scvChat.ScrollToVerticalOffset(scvChat.ExtentHeight);
                        }
                    }
                    pollTimer.Start();
                    // From here on, new PelleVel messages may raise popups.
                    firstchat = false;
                }
            }
            else
            {
                // A failed request hides the chat input until a poll succeeds, and polling goes
                // on.
                tbxChat.Visibility = Visibility.Hidden;
                btnSend.Visibility = Visibility.Hidden;
                pollTimer.Start();
            }
            
        }

        /// <summary>
        /// Counts down one second per tick. Once remainingTime reaches 0 and shows 00:00, the next
        /// tick stops the timer.
        /// </summary>
        void countdownTimer_Tick(object sender, EventArgs e)
        {
            if (remainingTime < 1)
            {
                countdownTimer.Stop();
                tblTime.Text = "00:00";
                return;
            }
            remainingTime--;
            TimeSpan time = TimeSpan.FromSeconds(remainingTime);
            tblTime.Text = time.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Returns true only when element is visible and its bounds, mapped into container's
        /// coordinates, lie wholly inside container. Partly clipped elements count as not visible.
        /// TransformToAncestor requires container to be an ancestor of element.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds);
        }
    }
}
