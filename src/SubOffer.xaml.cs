/*
 * Drives a window in which the seller works through one sub-offer: it shows the order details,
 * chats with support, uploads proof files and submits the sale. All of this goes over HTTP POSTs
 * to Misc.host carrying the Credentials token. A caller fills order, amount and subid and then
 * calls SetSubOffer, which shows the details and starts a five-second poll and, when a time is
 * already shown, a one-second countdown. Each poll either closes the window on a final verdict or
 * adds new chat messages, skipping ids already kept in GotChats, which GoChat also extends with
 * the ids of messages the user sends. Closing before isDone is set asks for confirmation and
 * reports the cancellation to the server, and every close that goes ahead stops both timers.
 */
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using pellevel.TempUI;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for SubOffer.xaml
    /// </summary>
    public partial class SubOffer : Window
    {
        /// <summary>
        /// Order shown in this window; the caller sets it before SetSubOffer, and its region,
        /// server and faction are also sent when the sale is submitted.
        /// </summary>
        public Order order = new Order();
        /// <summary>
        /// Fires every five seconds once SetSubOffer starts it; the tick handler stops it while its
        /// request runs and starts it again afterward, so a new poll does not begin while one is
        /// pending.
        /// </summary>
        private DispatcherTimer pollTimer = new DispatcherTimer();
        /// <summary>
        /// Gold quantity of this sub-offer; it is shown, multiplied by order.ppu for the price, and
        /// sent with the status change.
        /// </summary>
        public int amount;
        /// <summary>
        /// Set once the offer has a final outcome, so Window_Closing closes without asking or
        /// sending a cancel.
        /// </summary>
        private bool isDone = false;
        /// <summary>
        /// Ids of chat messages already on screen, both received and sent, used by pollTimer_Tick
        /// to add each message only once.
        /// </summary>
        private int[] GotChats = new int[] { };
        //offer
        private int remainingTime = 900;
        /// <summary>
        /// Ticks once a second and lowers remainingTime, which starts at 900 seconds, fifteen
        /// minutes.
        /// </summary>
        private DispatcherTimer countdownTimer = new DispatcherTimer();
        private bool firstchat = true;
        /// <summary>
        /// Sub-offer id sent as subid to the send, upload and status calls, and as order_id to the
        /// chat poll.
        /// </summary>
        public int subid;
        /// <summary>
        /// Clears the shared file list so files picked for an earlier offer are not uploaded with
        /// this one, and sets Misc.timer to false until the window closes.
        /// </summary>
        public SubOffer()
        {
            InitializeComponent();
            Misc.currentFiles = new string[] { };
            Misc.timer = false;
        }

        /// <summary>
        /// Sends the typed text, doing nothing when the box is empty.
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
        /// Shows the message at once, posts it in the background, then marks it sent and records
        /// the id the server returns.
        /// </summary>
        private async Task GoChat()
        {

            // Polling pauses during the send so no new poll begins while this message's id is not
            // yet in GotChats, which could otherwise show it a second time.
            pollTimer.Stop();
            ChatMessage chatMessage = new ChatMessage();
            chatMessage.tbxMessage.Text = tbxChat.Text;
            chatMessage.tblSender.Text = Misc.user.name;
            // Height grows 28 units for every full 27 characters: a 60-character message gives 78
            // + (60 / 27) * 28 = 78 + 2 * 28 = 134.
            chatMessage.Height = 78 + (tbxChat.Text.Length / 27) * 28;
            tbxChat.Text = "";
            spChat.Children.Add(chatMessage);
            // The text is read back from the bubble because tbxChat has just been cleared.
            string message = chatMessage.tbxMessage.Text;
            scvChat.ScrollToVerticalOffset(scvChat.ExtentHeight);
            string Response = "0";
            await Task.Run(() =>
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/SendMessage.php";
                    WebClient wc = new WebClient();
                    wc.QueryString.Add("token", Credentials._token);
                    wc.QueryString.Add("message", message);
                    wc.QueryString.Add("isOffer", "1");
                    wc.QueryString.Add("subid", subid.ToString());
                    // The query string values are posted as form fields.
                    byte[] result = wc.UploadValues(url, "POST", wc.QueryString);
                    Response = Encoding.UTF8.GetString(result);
                }
                catch (Exception)
                {
                    // A failed send keeps Response "0".
                }
                return;
            });
            // The reply is the new message id. "0", or a reply that is not a number, leaves the
            // message without the "Sent" status.
            int id;
            if (int.TryParse(Response, out id) && id != 0)
            {
                chatMessage.tblMessageStatus.Text = "Sent";
            }
            // The id is stored even when it is 0, so a failed send still lands in GotChats.
            chatMessage.id = id;
            if (GotChats == null)
            {
                GotChats = new int[] { id };
            }
            else
            {
                GotChats = GotChats.Concat(new[] { id }).ToArray();
            }
            pollTimer.Start();
        }

        /// <summary>
        /// Passes the message and id on to Chat.SendChat with its last argument set to true.
        /// </summary>
        private async Task SendMessage(string message, int id)
        {
            await Chat.SendChat(message, id, true);
        }

        /// <summary>
        /// Runs on every close, including the ones this class starts itself after a final result.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isDone)
            {
                // Answering No cancels the close and leaves both timers running.
                if (MessageBox.Show("آیا از آفر صرف نظر میکنید؟", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // Timers stop before the cancel request so no poll runs while it is pending.
                    pollTimer.Tick -= pollTimer_Tick;
                    pollTimer.Stop();
                    countdownTimer.Tick -= countdownTimer_Tick;
                    countdownTimer.Stop();
                    // This request runs synchronously on the UI thread, so the window waits for
                    // the server's reply or the failure.
                    try
                    {
                        string url = Misc.host + "/non-wordpress/App/Cancel_SubOffer.php";
                        WebClient wc = new WebClient();
                        wc.QueryString.Add("token", Credentials._token);
                        wc.QueryString.Add("order_id", order.id.ToString());
                        wc.UploadValues(url, "POST", wc.QueryString);
                    }
                    catch (Exception)
                    {
                        // The window still closes; the offer stays active on the server, and the
                        // next load opens it again.
                        new Error() { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                    }
                }
            }
            // Every close that goes ahead ends here; removing the handlers as well as stopping
            // means no tick reaches this window afterward, and Misc.timer returns to true.
            pollTimer.Tick -= pollTimer_Tick;
            pollTimer.Stop();
            countdownTimer.Tick -= countdownTimer_Tick;
            countdownTimer.Stop();
            Misc.timer = true;
        }

        /// <summary>
        /// Only the Return key sends; any key is ignored while the box is empty, and other keys
        /// type normally.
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
        /// Requires at least one picked file, uploads each, and only after all succeed asks the
        /// server to move the sub-offer on.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (Misc.currentFiles.Length < 1)
            {
                new Error() { tblMessage = { Text = "شما هیچ فایلی برای آپلود انتخاب نکرده اید!" } }.ShowDialog();
                return;
            }
            // Swapping the button for the wait text keeps the user from submitting twice while the
            // uploads run.
            btnOk.Visibility = Visibility.Collapsed;
            tblWait.Visibility = Visibility.Visible;
            var files = Misc.currentFiles;
            try
            {
                string Response = "";
                // Files upload one at a time, and the first one that fails stops the rest, so the
                // check below sees "success" only when every file was stored.
                foreach (string file in files)
                {
                    //send file to server
                    await Task.Run(() =>
                    {
                        // Each upload posts the file with the token and subid as query string
                        // values; the reply text must be exactly success.
                        System.Collections.Specialized.NameValueCollection outgoingQueryString = new System.Collections.Specialized.NameValueCollection();
                        {
                            outgoingQueryString.Add("token", Credentials._token);
                            outgoingQueryString.Add("subid", subid.ToString());
                            string url = Misc.host + "/non-wordpress/App/UploadFile.php";
                            WebClient webClient = new WebClient
                            {
                                QueryString = outgoingQueryString,
                            };
                            var result = webClient.UploadFile(url, file);
                            Response = Encoding.UTF8.GetString(result);
                            return;
                        }
                    });
                    if (Response != "success")
                    {
                        break;
                    }
                }
                if (Response == "success")
                {
                    //call api to change status of order
                    string url = Misc.host + "/non-wordpress/App/ChangeSubOfferStatus.php";
                    // This status request runs on the UI thread, not through Task.Run like the
                    // uploads.
                    WebClient wc = new WebClient();
                    wc.QueryString.Add("token", Credentials._token);
                    wc.QueryString.Add("subid", subid.ToString());
                    wc.QueryString.Add("amount", amount.ToString());
                    wc.QueryString.Add("region", order.region);
                    wc.QueryString.Add("realm", order.server);
                    wc.QueryString.Add("faction", order.faction);
                    byte[] result = wc.UploadValues(url, "POST", wc.QueryString);
                    string statusReply = Encoding.UTF8.GetString(result);
                    // Both 111 and 110 count as an accepted sale.
                    if (statusReply == "111" || statusReply == "110")
                    {
                        BitmapImage bitSucc = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                        Error error = new Error();
                        error.img.Source = bitSucc;
                        error.tblMessage.Text = "فروش شما ثبت گردید و در وضعیت بررسی توسط کارشناس قرار گرفت و ممکن است تا چند ساعت طول بکشد.";
                        // The window hides before the dialog shows, and isDone is set so the Close
                        // after it skips the cancel prompt.
                        this.Hide();
                        isDone = true;
                        pollTimer.Stop();
                        error.ShowDialog();
                        this.Close();
                        return;
                    }
                    else if (statusReply == "Invalid Request")
                    {
                        // An invalid request is also final: the window closes without reporting a
                        // cancel.
                        Error error = new Error();
                        error.tblMessage.Text = "درخواست نا معتبر!";
                        this.Hide();
                        isDone = true;
                        error.ShowDialog();
                        pollTimer.Stop();
                        this.Close();
                        return;
                    }
                    else
                    {
                        // Any other reply restores the button so the user can submit again.
                        new Error() { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                        tblWait.Visibility = Visibility.Collapsed;
                        btnOk.Visibility = Visibility.Visible;
                        return;
                    }

                }
                else
                {
                    new Error() { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                    tblWait.Visibility = Visibility.Collapsed;
                    btnOk.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
                // Failed network calls, including a throw from the status request, land here and
                // restore the button.
                new Error() { tblMessage = { Text = "خطا در برقراری ارتباط!" } }.ShowDialog();
                tblWait.Visibility = Visibility.Collapsed;
                btnOk.Visibility = Visibility.Visible;
            }
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            // Picks one file at a time; each pick is added to the shared list and shown at the top
            // of spFiles.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "انتخاب فایل",
                CheckFileExists = true,
                CheckPathExists = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true,
            };
            //Show the dialog.
            var dialog = openFileDialog.ShowDialog();
            // ShowDialog returns bool?, so comparing with true treats a cancel and a null result
            // alike.
            var success = true;
            if (dialog == success)
            {
                FileInfo info = new FileInfo(openFileDialog.FileName);
                // The limit is 25 * 1024 * 1024 = 26,214,400 bytes; a larger file is refused and
                // not added.
                if (info.Length > (int)(25 * 1024 * 1024))
                {
                    new Error() { tblMessage = { Text = "حجم فایل باید کمتر از 25 مگابایت باشد!" } }.ShowDialog();
                    return;
                }
                FileT fileT = new FileT();
                fileT.filename = openFileDialog.FileName;
                // Misc.AddFile records the full path that btnOk_Click uploads; the list shows only
                // the short name.
                Misc.AddFile(fileT.filename);
                fileT.tblFileName.Text = openFileDialog.SafeFileName;
                // Inserting at index 0 puts the newest pick first.
                spFiles.Children.Insert(0, fileT);
            }
        }
        /// <summary>
        /// Call after order, amount and subid are set; it fills the detail fields and starts the
        /// timers, and each call adds another Tick handler.
        /// </summary>
        public void SetSubOffer()
        {
            if (order.character_name != null)
            {
                tblCharacter.Text = order.character_name.ToString();
            }
            else
            {
                // A missing character name shows 0.
                tblCharacter.Text = "0";
            }
            // N0 formats with group separators and no decimals, so 1234567 becomes 1,234,567 under
            // an English culture.
            tblGold.Text = amount.ToString("N0");
            tblPrice.Text = (amount * order.ppu).ToString("N0");
            tblServer.Text = order.region + " - " + order.server + " - " + order.faction;
            tblMethod.Text = order.method;
            pollTimer.Tick += new EventHandler(pollTimer_Tick);
            pollTimer.Interval = new TimeSpan(0, 0, 5);
            pollTimer.Start();
            // The countdown starts only when tblTime already holds something other than --:--.
            if (tblTime.Text != "--:--")
            {
                countdownTimer.Tick += new EventHandler(countdownTimer_Tick);
                countdownTimer.Interval = new TimeSpan(0, 0, 1);
                countdownTimer.Start();
            }


        }

        /// <summary>
        /// Stops the timer, fetches the chat, then acts on the reply.
        /// </summary>
        private async void pollTimer_Tick(object sender, EventArgs e)
        {
            pollTimer.Stop();
            //get new messages
            string Response = "";
            bool success = false;
            await Task.Run(() =>
            {
                try
                {
                    string url = Misc.host + "/non-wordpress/App/GetChat.php";
                    WebClient wc = new WebClient();
                    wc.QueryString.Add("token", Credentials._token);
                    wc.QueryString.Add("order_id", subid.ToString());
                    byte[] result = wc.UploadValues(url, "POST", wc.QueryString);
                    Response = Encoding.UTF8.GetString(result);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
                return;
            });
            if (success)
            {
                // A reply of 1 means the gold transfer was approved and -1 that the offer failed;
                // both close the window without restarting the poll.
                if (Response == "1")
                {
                    BitmapImage bitSucc = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                    Error error = new Error();
                    error.img.Source = bitSucc;
                    error.tblMessage.Text = "انتقال گلد توسط تیم پشتیبانی تایید شد.";
                    this.Hide();
                    isDone = true;
                    pollTimer.Stop();
                    error.ShowDialog();
                    this.Close();
                }
                else if (Response == "-1")
                {
                    Error error = new Error();
                    error.tblMessage.Text = "متاسفانه شما موفق به انجام این آفر نشدید!";
                    this.Hide();
                    isDone = true;
                    pollTimer.Stop();
                    error.ShowDialog();
                    this.Close();
                }
                else
                {
                    // Any other reply is read as a chat list, and the chat input shows again in
                    // case a failed poll hid it.
                    this.tbxChat.Visibility = Visibility.Visible;
                    this.btnSend.Visibility = Visibility.Visible;
                    Chat[] chats = new Chat[] { };
                    try
                    {
                        // A null result from DeserializeObject falls back to the empty array.
                        chats = JsonConvert.DeserializeObject<Chat[]>(Response) ?? chats;
                    }
                    catch (JsonException)
                    {
                        // An empty or unreadable reply adds nothing, and the next poll tries again.
                    }
                    foreach (Chat chat in chats)
                    {
                        // Messages whose id is already in GotChats, the user's own sent ones
                        // included, are skipped.
                        if (!GotChats.Contains(chat.id))
                        {
                            //create message
                            ChatMessage chatmsg = new ChatMessage();
                            chatmsg.tblMessageStatus.Visibility = Visibility.Hidden;
                            chatmsg.tblSender.Text = chat.sender;
                            chatmsg.tbxMessage.Text = chat.message;
                            // Same height rule as in GoChat: 78 plus 28 for every full 27
                            // characters.
                            chatmsg.Height = 78 + (chatmsg.tbxMessage.Text.Length / 27) * 28;
                            //add to got messages
                            GotChats = GotChats.Concat(new[] { chat.id }).ToArray();
                            //if system message change color
                            if (chat.sender == "PelleVel")
                            {
                                // Messages from the "PelleVel" sender are styled apart from the
                                // seller's own.
                                chatmsg.GridMain.HorizontalAlignment = HorizontalAlignment.Left;
                                chatmsg.chatBG.Color = Colors.DarkBlue;
                                chatmsg.tbxMessage.Foreground = Brushes.White;
                                chatmsg.tblSender.Foreground = Brushes.White;
                                //notify
                                if (Misc.Notify)
                                {
                                    // A popup appears only when notifications are on and neither
                                    // SMAIN nor tbxChat has focus.
                                    if (!this.SMAIN.IsFocused && !this.tbxChat.IsFocused)
                                    {
                                        try
                                        {
                                            new PopUp() { tbltitle = { Text = "PelleVel" }, tblNotif = { Text = chat.message } }.Show();
                                        }
                                        catch (Exception)
                                        {
                                            // If the popup cannot be shown, an error dialog
                                            // appears and then the whole application shuts down.
                                            new Error() { tblMessage = { Text = "خطا مهم پا پشتیبانی تماس بگیرید!!" } }.ShowDialog();
                                            System.Windows.Application.Current.Shutdown();
                                        }
                                    }

                                }
                            }

                            //add to sp
                            spChat.Children.Insert(spChat.Children.Count, chatmsg);
                            // Scrolls to the bottom after each new message.
                            scvChat.ScrollToVerticalOffset(scvChat.ExtentHeight);
                        }
                    }
                    // Polling restarts only on this branch and the failure branch, so a final
                    // verdict ends it.
                    pollTimer.Start();
                    firstchat = false;
                }

            }
            else
            {
                // When the poll fails, the input hides until a later poll succeeds, and polling
                // goes on.
                this.tbxChat.Visibility = Visibility.Collapsed;
                this.btnSend.Visibility = Visibility.Collapsed;
                pollTimer.Start();
            }
        }

        /// <summary>
        /// Counts one second per tick: from 900 the first tick shows 14:59, and at 0 the text
        /// switches to the finished message and the timer stops.
        /// </summary>
        private void countdownTimer_Tick(object sender, EventArgs e)
        {
            remainingTime--;
            if (remainingTime < 1)
            {
                tblTime.Text = "تمام شده";
                countdownTimer.Stop();
                return;
            }
            TimeSpan time = TimeSpan.FromSeconds(remainingTime);
            tblTime.Text = time.ToString(@"mm\:ss");
        }
    }

    /// <summary>
    /// Plain data type with only settable properties and no behaviour.
    /// </summary>
    public class Token
    {
        public int id { get; set; }
        public string user { get; set; }
        public string type { get; set; }
        public string battle_tag { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
        public string details { get; set; }
        public int time { get; set; }
        public string status { get; set; }
    }
}
