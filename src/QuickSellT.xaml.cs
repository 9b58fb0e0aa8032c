/*
 * Each QuickSellT is one editable row of a gold sell request, and its sibling rows share the same
 * parent StackPanel. The input controls fill the public qs object, and three endpoints under
 * Misc.host use it to create, update or remove the request on the server. Each network call runs
 * inside Task.Run, and its text reply lands in the shared reply field before the awaiting handler
 * reads it. SetST works the other way: it paints a stored qs into the controls and locks them.
 * While tbStatus holds neither the unsaved nor the inactive text, edits show Update and Cancel and
 * hide Delete.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using MahApps.Metro.IconPacks;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

using System.Threading.Tasks;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for QuickSellT.xaml
    /// </summary>
    public partial class QuickSellT : UserControl
    {
        /// <summary>
        /// The last server reply. GetUpload, GetUploadU and DeleteQuickSell each overwrite it, and
        /// the calling handler reads it right after its await.
        /// </summary>
        string reply;
        /// <summary>
        /// The row's model. It is filled from the inputs on accept and on update, and it is read by
        /// SetST, btnStart_Click, btnCancel_Click and by sibling rows during the duplicate check in
        /// btnAccept_Click.
        /// </summary>
        public QuickSell qs = new QuickSell();
        public QuickSellT()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the region's retail realm box for its classic one. When the region is neither EU
        /// nor US, only the EU pair is collapsed and the US boxes keep their state.
        /// </summary>
        private void checkBox_IsClassic_Checked(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.Text == "اروپا")
            {
                comboBox_RetailEU.Visibility = Visibility.Collapsed;
                comboBox_ClassicEU.Visibility = Visibility.Visible;
            }
            else if (comboBox_Region.Text == "امریکا")
            {
                comboBox_RetailUS.Visibility = Visibility.Collapsed;
                comboBox_ClassicUS.Visibility = Visibility.Visible;
            }
            else
            {
                comboBox_RetailEU.Visibility = Visibility.Collapsed;
                comboBox_ClassicEU.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Mirror of the Checked handler. It shows the retail realm box again for the current
        /// region and hides the classic one.
        /// </summary>
        private void checkBox_IsClassic_Unchecked(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.Text == "اروپا")
            {
                comboBox_RetailEU.Visibility = Visibility.Visible;
                comboBox_ClassicEU.Visibility = Visibility.Collapsed;
            }
            else if (comboBox_Region.Text == "امریکا")
            {
                comboBox_RetailUS.Visibility = Visibility.Visible;
                comboBox_ClassicUS.Visibility = Visibility.Collapsed;
            }
            else
            {
                comboBox_RetailEU.Visibility = Visibility.Collapsed;
                comboBox_ClassicEU.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own dialog: required
        /// selections, the realm box that matches the region and classic flag, then the amount.
        /// Only after all of them pass, and no sibling row repeats region, realm and faction, is
        /// the request sent.
        /// </summary>
        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder text counts as empty, because tbGold_LostFocus puts it back into an
            // empty box.
            if (comboBox_Region.SelectedItem == null || comboBox_Faction.SelectedItem == null || tbGold.Text == "" || tbGold.Text == "مقدار گلد" || tbGold.Text == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            if (checkBox_IsClassic.IsChecked == true && comboBox_Region.Text == "اروپا" && comboBox_ClassicEU.SelectedItem == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            if (checkBox_IsClassic.IsChecked == false && comboBox_Region.Text == "اروپا" && comboBox_RetailEU.SelectedItem == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            if (checkBox_IsClassic.IsChecked == true && comboBox_Region.Text == "امریکا" && comboBox_ClassicUS.SelectedItem == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            if (checkBox_IsClassic.IsChecked == false && comboBox_Region.Text == "امریکا" && comboBox_RetailUS.SelectedItem == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            // Input longer than 11 characters, or that is not a whole number within the int range,
            // is rejected before any parsing.
            int gold;
            if (tbGold.Text.Length > 11 || !int.TryParse(tbGold.Text, out gold))
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            // The amount checks below reuse the already validated text, so Convert.ToInt32 gives
            // the same value as gold. Classic needs at least 500 and a multiple of 100, so 1250
            // fails and 1300 passes. Retail needs at least 200000 and a multiple of 100000, so
            // 250000 fails and 300000 passes.
            if (Convert.ToInt32(tbGold.Text) < 500 && checkBox_IsClassic.IsChecked == true)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "مقدار گلد باید بیشتر از 500 باشد!";
                err.ShowDialog();
                return;
            }
            if (Convert.ToInt32(tbGold.Text) < 200000 && checkBox_IsClassic.IsChecked != true)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "مقدار گلد باید بیشتر از 200000 باشد!";
                err.ShowDialog();
                return;
            }
            if (Convert.ToInt32(tbGold.Text) % 100 != 0 && checkBox_IsClassic.IsChecked == true)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "مقدار گلد باید عدد رندتری باشد!";
                err.ShowDialog();
                return;
            }
            if (Convert.ToInt32(tbGold.Text) % 100000 != 0 && checkBox_IsClassic.IsChecked != true)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "مقدار گلد باید عدد رندتری باشد!";
                err.ShowDialog();
                return;
            }
            // The model is filled before the duplicate scan, because the scan compares every row's
            // qs, including this one.
            qs.amount = gold;
            qs.is_classic = checkBox_IsClassic.IsChecked == true ? "1" : "0";
            qs.region = comboBox_Region.Text == "اروپا" ? "EU" : "US";
            qs.server = SelectedRealm();
            qs.faction = comboBox_Faction.Text;
            // Counts the rows whose region, realm and faction match this row's values.
            int matches = 0;
            // The loop also visits this control, and its qs was filled just above, so it always
            // matches itself once. matches > 1 therefore means another row has the same region, realm
            // and faction. The classic flag and the amount are not compared. Every child of the
            // parent panel must be a QuickSellT, or the foreach cast throws.
            foreach (QuickSellT row in (this.Parent as StackPanel).Children)
            {
                if(row.qs.region == qs.region && row.qs.server == qs.server && row.qs.faction == qs.faction)
                {
                    matches++;
                }

            }
            if(matches > 1)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "شما قبلا با این مشخصات درخواست داده اید!";
                err.ShowDialog();
                return;
            }
            // Any exception from the upload, or a reply that Convert.ToInt32 cannot parse, ends in
            // the generic retry dialog with the row still editable.
            try
            {
                await GetUpload(qs);
                // The create endpoint's reply is taken as the new request id. Delete and update
                // later send it back.
                qs.id = Convert.ToInt32(reply);
                id.Text = qs.id.ToString();
                // From here tbStatus no longer holds the unsaved text, so the change handlers
                // treat the row as saved. tbGold is not made read-only, so moving the caret in it
                // can still bring back Update.
                tbStatus.Text = "در انتظار پاسخ پشتیبانی";
                comboBox_ClassicEU.IsEnabled = false;
                comboBox_ClassicUS.IsEnabled = false;
                comboBox_Faction.IsEnabled = false;
                comboBox_Region.IsEnabled = false;
                comboBox_RetailEU.IsEnabled = false;
                comboBox_RetailUS.IsEnabled = false;
                checkBox_IsClassic.IsEnabled = false;
                // Button visibilities are set after the controls are disabled. Any handler fired
                // by that disabling then cannot leave Update or Cancel showing.
                btnAccept.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnUpdate.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Visible;
                BitmapImage image = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.img.Source = image;
                err.tblMessage.Text = "درخواست شما ثبت شد. همکاران ما درخواست را بررسی خواهند کرد و قیمت را به شما اعلام خواهند کرد.";
                err.ShowDialog();
                btnAccept.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Visible;

            }
            catch(Exception)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                err.ShowDialog();

            }

        }

        /// <summary>
        /// Strips every character except digits and '.', but leaves the placeholder alone. For
        /// example, "12a3" becomes "123", while "1.5" stays and is rejected later by int.TryParse.
        /// The null check covers a call made before the named field is assigned.
        /// </summary>
        private void tbGold_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbGold != null)
                if (tbGold.Text != "مقدار گلد")
                {
                    tbGold.Text = Regex.Replace(tbGold.Text, "[^.0-9]", "");
                }

        }

        /// <summary>
        /// Sends token, region, classic flag, realm, faction and amount as a POST form and returns
        /// the body as UTF-8 text. WebClient also appends its QueryString to the request address,
        /// so the same pairs appear in the URL as well. A network or HTTP error throws out of
        /// UploadValues and reaches the awaiting handler.
        /// </summary>
        private string UploadQuickSell(QuickSell s)
        {
            string url = Misc.host + "/non-wordpress/App/CreateQuickSell.php";
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("token", Credentials._token);
                client.QueryString.Add("region", s.region);
                client.QueryString.Add("classic", s.is_classic);
                client.QueryString.Add("server", s.server);
                client.QueryString.Add("faction", s.faction);
                client.QueryString.Add("amount", s.amount.ToString());

                byte[] result = client.UploadValues(url, "POST", client.QueryString);
                return System.Text.Encoding.UTF8.GetString(result);
            }
        }
        /// <summary>
        /// An exception from the upload surfaces at this await and passes on to btnAccept_Click's
        /// catch.
        /// </summary>
        private async Task GetUpload(QuickSell s)
        {
            // UploadStock runs on the thread pool, so the window stays responsive while it waits.
            reply = await Task.Run(() => UploadQuickSell(s));

        }

        /// <summary>
        /// A row still in the unsaved state is simply removed from the panel. A saved row instead
        /// has its inputs restored from qs, which drops the unsent edits.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if(tbStatus.Text == "در حال ایجاد")
            {
                (this.Parent as StackPanel).Children.Remove(this);
            }
            else
            {
                // Restoring these values can fire the selection and check handlers, which show
                // Update and Cancel. The visibilities are therefore set last so they win.
                tbGold.Text = qs.amount.ToString();
                checkBox_IsClassic.IsChecked = qs.is_classic == "1";
                comboBox_Region.Text = qs.region == "EU" ? "اروپا" : "امریکا";
                if (checkBox_IsClassic.IsChecked == true && qs.region == "EU")
                {
                    comboBox_ClassicEU.Text = qs.server;
                }
                else if (checkBox_IsClassic.IsChecked == false && qs.region == "EU")
                {
                    comboBox_RetailEU.Text = qs.server;
                }
                else if (checkBox_IsClassic.IsChecked == true && qs.region == "US")
                {
                    comboBox_ClassicUS.Text = qs.server;
                }
                else
                {
                    comboBox_RetailUS.Text = qs.server;
                }
                comboBox_Faction.Text = qs.faction;
                btnCancel.Visibility = Visibility.Collapsed;
                btnUpdate.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Visible;

            }


        }

        /// <summary>
        /// Unlike btnAccept_Click, these checks compare the visible texts with fixed prompt strings
        /// instead of testing SelectedItem, and no duplicate check is made.
        /// </summary>
        private async void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.Text == "سرور" || comboBox_Faction.Text == "فکشن" || tbGold.Text == "" || tbGold.Text == null)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == true && comboBox_ClassicEU.Text == "سرور")
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == false && comboBox_RetailEU.Text == "ریلم")
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            // The amount follows the rules of btnAccept_Click: a whole number, at least 500 and a
            // multiple of 100 for classic, at least 200000 and a multiple of 100000 for retail.
            int gold;
            bool classic = checkBox_IsClassic.IsChecked == true;
            if (!int.TryParse(tbGold.Text, out gold) || gold < (classic ? 500 : 200000) || gold % (classic ? 100 : 100000) != 0)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "ورودی های خود را چک کنید!";
                err.ShowDialog();
                return;
            }
            // id.Text is written by SetST and by btnAccept_Click.
            qs.id = Convert.ToInt32(id.Text);
            qs.amount = gold;
            qs.is_classic = checkBox_IsClassic.IsChecked == true ? "1" : "0";
            qs.region = comboBox_Region.Text == "اروپا" ? "EU" : "US";
            qs.server = SelectedRealm();
            qs.faction = comboBox_Faction.Text;
            // The update reply is not inspected. Any response moves the row to the waiting status,
            // and only an exception shows the retry dialog.
            try
            {
                await GetUploadU(qs);
                tbStatus.Text = "در انتظار پاسخ پشتیبانی";
                btnUpdate.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Visible;
            }
            catch(Exception)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                err.ShowDialog();

            }

        }
        /// <summary>
        /// Same form as UploadQuickSell plus the id, posted to the update endpoint. Its reply text
        /// goes to reply through GetUploadU.
        /// </summary>
        private string UploadQuickSellU(QuickSell s)
        {
            string url = Misc.host + "/non-wordpress/App/UpdateStock.php";
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("token", Credentials._token);
                client.QueryString.Add("id", s.id.ToString());
                client.QueryString.Add("region", s.region);
                client.QueryString.Add("classic", s.is_classic);
                client.QueryString.Add("server", s.server);
                client.QueryString.Add("faction", s.faction);
                client.QueryString.Add("amount", s.amount.ToString());

                byte[] result = client.UploadValues(url, "POST", client.QueryString);
                return System.Text.Encoding.UTF8.GetString(result);
            }
        }
        /// <summary>
        /// Runs the update on the thread pool and stores its reply in the shared field. Exceptions
        /// surface at the await in btnUpdate_Click.
        /// </summary>
        private async Task GetUploadU(QuickSell s)
        {
            reply = await Task.Run(() => UploadQuickSellU(s));

        }

        /// <summary>
        /// The new region is read from the added item rather than from comboBox_Region.Text, which
        /// may still hold the previous choice while this event runs. The handler expects at least
        /// one ComboBoxItem in AddedItems.
        /// </summary>
        private void comboBox_Region_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string Selected = ((ComboBoxItem)e.AddedItems[0]).Content.ToString();
            // On a saved row a region change only swaps the buttons. The realm boxes are switched
            // only while the row is unsaved or inactive, choosing classic or retail from the
            // checkbox.
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == true)
            {
                if (Selected == "امریکا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Visible;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
                else if (Selected == "اروپا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Visible;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (Selected == "امریکا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Visible;
                }
                else if (Selected == "اروپا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Visible;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The row leaves the panel only when the server answers exactly "1". Any other reply, or
        /// an exception, keeps the row and shows the retry dialog.
        /// </summary>
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await DeleteQuickSell(qs);
                if (reply == "1")
                {
                    (this.Parent as StackPanel).Children.Remove(this);
                }
                else
                {
                    pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                    err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                    err.ShowDialog();
                }
            }
            catch(Exception)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                err.ShowDialog();
            }
        }

        /// <summary>
        /// Posts only the token and the id. An unsaved row still sends its default id.
        /// </summary>
        private string DeleteReq(QuickSell s)
        {
            string url = Misc.host + "/non-wordpress/App/RemoveQuickSell.php";
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("token", Credentials._token);
                client.QueryString.Add("id", s.id.ToString());
                byte[] result = client.UploadValues(url, "POST", client.QueryString);
                return System.Text.Encoding.UTF8.GetString(result);
            }
        }
        private async Task DeleteQuickSell(QuickSell s)
        {
            reply = await Task.Run(() => DeleteReq(s));

        }

        /// <summary>
        /// Loads a stored request into the row. Callers set qs first, and the row is then
        /// read-only: only Delete, and Start for a Ready request, stay usable.
        /// </summary>
        public void SetST()
        {
            tbGold.Foreground = Brushes.White;
            id.Text = qs.id.ToString();
            tbGold.Text = qs.amount.ToString();
            checkBox_IsClassic.IsChecked = qs.is_classic == "1";
            comboBox_Region.Text = qs.region == "EU" ? "اروپا" : "امریکا";
            // Picks the one realm box that matches the classic flag and region, and shows it. Any
            // region other than EU falls through to the US boxes, with retail as the last case.
            if (checkBox_IsClassic.IsChecked == true && qs.region == "EU")
            {
                comboBox_ClassicEU.Text = qs.server;
                comboBox_ClassicEU.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == false && qs.region == "EU")
            {
                comboBox_RetailEU.Text = qs.server;
                comboBox_RetailEU.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == true && qs.region == "US")
            {
                comboBox_ClassicUS.Text = qs.server;
                comboBox_ClassicUS.Visibility = Visibility.Visible;
            }
            else
            {
                comboBox_RetailUS.Text = qs.server;
                comboBox_RetailUS.Visibility = Visibility.Visible;
            }
            comboBox_Faction.Text = qs.faction;
            tbGold.IsReadOnly = true;
            comboBox_ClassicEU.IsEnabled = false;
            comboBox_ClassicUS.IsEnabled = false;
            comboBox_Faction.IsEnabled = false;
            comboBox_Region.IsEnabled = false;
            comboBox_RetailEU.IsEnabled = false;
            comboBox_RetailUS.IsEnabled = false;
            checkBox_IsClassic.IsEnabled = false;
            btnAccept.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            btnUpdate.Visibility = Visibility.Collapsed;
            btnDelete.Visibility = Visibility.Visible;
            // Maps the server status to label, color and buttons. Complete, Check and Ready show
            // the price formatted with "N0"; for example, 1500000 becomes "1,500,000" under an
            // English culture. Canceled shows the raw price, and Rejected leaves the price panel
            // hidden. Any status not listed reads as expired.
            if (qs.status == "New")
            {
                tbStatus.Text = "در انتظار پاسخ";
                tbStatus.Foreground = Brushes.Gold;
            }
            else if (qs.status == "Complete")
            {
                tbPrice.Text = Convert.ToInt32(qs.price).ToString("N0");
                tbStatus.Text = "تائید شده";
                btnStart.Visibility = Visibility.Collapsed;
                SpPrice.Visibility = Visibility.Visible;
                tbStatus.Foreground = Brushes.Green;
            }
            else if (qs.status == "Check")
            {
                tbPrice.Text = Convert.ToInt32(qs.price).ToString("N0");
                tbStatus.Text = "در حال بررسی";
                // A request under review cannot be deleted, so Delete is hidden only in this case.
                btnDelete.Visibility = Visibility.Collapsed;
                btnStart.Visibility = Visibility.Collapsed;
                SpPrice.Visibility = Visibility.Visible;
                tbStatus.Foreground = Brushes.Gold;
            }
            else if (qs.status == "Ready")
            {
                tbPrice.Text = Convert.ToInt32(qs.price).ToString("N0");
                tbStatus.Text = "آماده تحویل";
                btnStart.Visibility = Visibility.Visible;
                SpPrice.Visibility = Visibility.Visible;
                tbStatus.Foreground = Brushes.Gold;
            }
            else if (qs.status == "Canceled")
            {
                tbPrice.Text = qs.price.ToString();
                tbStatus.Text = "لغو شده";
                tbStatus.Foreground = Brushes.Red;
                btnDelete.Visibility = Visibility.Visible;
                btnStart.Visibility = Visibility.Collapsed;
            }
            else if (qs.status == "Rejected")
            {
                tbStatus.Text = "رد شده";
                tbStatus.Foreground = Brushes.Red;
            }
            else
            {
                tbStatus.Text = "منقضی";
                tbStatus.Foreground = Brushes.Red;
            }

        }

        /// <summary>
        /// On a saved row, a realm change offers Update and Cancel in place of Delete. The unsaved
        /// and inactive states are left alone, because Accept handles them.
        /// </summary>
        private void comboBox_RetailEU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Fires on IsEnabled changes, for example when btnAccept_Click or SetST disables the
        /// checkbox. Those callers set the buttons afterwards to override this.
        /// </summary>
        private void checkBox_IsClassic_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }

        }

        private void comboBox_Faction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        private void tbGold_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // A row locked by SetST keeps its buttons when the caret moves in its read-only box.
            if (!tbGold.IsReadOnly && tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Returns the text of the realm box that matches region and classic flag. For example, EU
        /// with classic checked gives comboBox_ClassicEU.Text, and a region that is neither EU nor
        /// US gives an empty string.
        /// </summary>
        private string SelectedRealm()
        {
            return comboBox_Region.Text == "اروپا" ? checkBox_IsClassic.IsChecked == true ? comboBox_ClassicEU.Text : comboBox_RetailEU.Text : comboBox_Region.Text == "امریکا" ? checkBox_IsClassic.IsChecked == true ? comboBox_ClassicUS.Text : comboBox_RetailUS.Text : "";
        }

        /// <summary>
        /// Same logic as comboBox_Region_SelectionChanged, but it reads the region from
        /// comboBox_Region.Text because there is no selection event data here.
        /// </summary>
        private void comboBox_Region_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == true)
            {
                if (comboBox_Region.Text == "امریکا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Visible;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
                else if (comboBox_Region.Text == "اروپا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Visible;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (comboBox_Region.Text == "امریکا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailUS.Visibility = Visibility.Visible;
                }
                else if (comboBox_Region.Text == "اروپا")
                {
                    comboBox_ClassicUS.Visibility = Visibility.Collapsed;
                    comboBox_ClassicEU.Visibility = Visibility.Collapsed;
                    comboBox_RetailEU.Visibility = Visibility.Visible;
                    comboBox_RetailUS.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// When Misc.user.is_on is 0 the handler shows a message and stops before any request.
        /// Otherwise it copies qs into a new Quick dialog, asks the server to mark the request
        /// Active, and opens the dialog only if the reply is exactly "1".
        /// </summary>
        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if(Misc.user.is_on == 0)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "هم اکنون خارج از تایم کاری PelleVel می باشد.";
                err.ShowDialog();
                return;
            }
            Quick q = new Quick();
            q.qs.id = qs.id;
            q.qs.is_classic = qs.is_classic;
            q.qs.method = qs.method;
            q.qs.price = qs.price;
            q.qs.region = qs.region;
            q.qs.character_name = qs.character_name;
            q.qs.date = qs.date;
            q.qs.amount = qs.amount;
            q.qs.server = qs.server;
            q.qs.faction = qs.faction;
            q.qs.user = qs.user;
            // SetQuickSell is called before the status request, so the dialog is prepared even
            // when the server later refuses.
            q.SetQuickSell();
            // The lambda writes Response through the closure. It keeps "0", and so counts as a
            // failure, if the request ends without setting it.
            string Response = "0";
            try
            {
                await Task.Run(() =>
                {
                    string url = Misc.host + "/non-wordpress/App/ChangeQuickSellStatus.php";
                    using (WebClient client = new WebClient())
                    {
                        client.QueryString.Add("token", Credentials._token);
                        client.QueryString.Add("id", qs.id.ToString());
                        client.QueryString.Add("status", "Active");

                        byte[] result = client.UploadValues(url, "POST", client.QueryString);
                        Response = System.Text.Encoding.UTF8.GetString(result);
                    }
                    return;
                }
                );
            }
            catch (Exception)
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                err.ShowDialog();
                return;
            }
            if (Response == "1")
            {
                // Hidden rather than Collapsed, so the row keeps its layout while the dialog is
                // open. Showing the dialog modally blocks this handler until it closes.
                btnStart.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Hidden;
                q.ShowDialog();
            }
            else
            {
                pellevel.TempUI.Error err = new pellevel.TempUI.Error();
                err.tblMessage.Text = "خطا! لطفا مجددا تلاش کنید.";
                err.ShowDialog();
            }
        }

        /// <summary>
        /// Clears the placeholder on focus so the user types into an empty box. The white
        /// foreground replaces the gray placeholder color.
        /// </summary>
        private void tbGold_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbGold != null)
                if (tbGold.Text == "مقدار گلد")
                {
                    tbGold.Text = "";
                    tbGold.Foreground = Brushes.White;
                }
        }

        private void tbxReq_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbxReq_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void StackPanel_LostFocus(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Puts the placeholder back when the box is left empty. btnAccept_Click treats that text
        /// the same as empty input.
        /// </summary>
        private void tbGold_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbGold != null)
                if (tbGold.Text == "")
                {
                    tbGold.Text = "مقدار گلد";
                    tbGold.Foreground = Brushes.LightSlateGray;
                }
        }
    }
}
