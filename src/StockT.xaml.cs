/*
 * Edits one gold stock listing (region, classic or retail type, realm, faction and gold amount) as
 * a row in a list, and sends it to a server. Four realm combo boxes, one per type and region pair,
 * are meant to show one at a time, and SelectedRealm reads whichever one matches the region and
 * classic checkbox. The status text works as a mode flag: the "being created" and "inactive" texts
 * mark a new row, and any other status marks a saved row, where edits show Update and Cancel and
 * hide Delete. Accept posts a new listing and stores the returned id, while Update and Delete post
 * with that id. Each request runs off the UI thread and leaves its raw response in the shared
 * reply field, which the caller reads right after the await.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for StockT.xaml
    /// </summary>
    public partial class StockT : UserControl
    {
        /// <summary>
        /// Raw UTF-8 body of the latest server response. GetUpload, GetUploadU and DeleteStock
        /// write it, and the handler that awaited them reads it; one field serves all three
        /// requests.
        /// </summary>
        string reply;
        /// <summary>
        /// The listing this row stands for. btnAccept_Click fills it before upload, a caller fills
        /// it before SetST, and btnCancel_Click reads it back to restore the controls.
        /// </summary>
        public Stock stock = new Stock();

        public StockT() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checking classic shows the classic realm list of the chosen region and hides the other
        /// three lists. With neither region label selected, all four lists stay hidden.
        /// </summary>
        private void checkBox_IsClassic_Checked(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.Text == "اروپا")
            {
                comboBox_RetailEU.Visibility = Visibility.Hidden;
                comboBox_ClassicEU.Visibility= Visibility.Visible;
                comboBox_RetailUS.Visibility = Visibility.Hidden;
                comboBox_ClassicUS.Visibility = Visibility.Hidden;
            }
            else if (comboBox_Region.Text == "امریکا")
            {
                comboBox_RetailUS.Visibility = Visibility.Hidden;
                comboBox_ClassicUS.Visibility = Visibility.Visible;
                comboBox_RetailEU.Visibility = Visibility.Hidden;
                comboBox_ClassicEU.Visibility = Visibility.Hidden;
            }
            else
            {
                comboBox_RetailEU.Visibility = Visibility.Hidden;
                comboBox_ClassicEU.Visibility = Visibility.Hidden;
                comboBox_RetailUS.Visibility = Visibility.Hidden;
                comboBox_ClassicUS.Visibility = Visibility.Hidden;
            }

            // As in checkBox_IsClassic_Unchecked, a saved row goes into edit mode.
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: unchecking shows the retail realm list of the chosen
        /// region instead.
        /// </summary>
        private void checkBox_IsClassic_Unchecked(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.Text == "اروپا")
            {
                comboBox_RetailEU.Visibility = Visibility.Visible;
                comboBox_ClassicEU.Visibility = Visibility.Hidden;
                comboBox_RetailUS.Visibility = Visibility.Hidden;
                comboBox_ClassicUS.Visibility = Visibility.Hidden;
            }
            else if (comboBox_Region.Text == "امریکا")
            {
                comboBox_RetailUS.Visibility = Visibility.Visible;
                comboBox_ClassicUS.Visibility = Visibility.Hidden;
                comboBox_RetailEU.Visibility = Visibility.Hidden;
                comboBox_ClassicEU.Visibility = Visibility.Hidden;
            }
            else
            {
                comboBox_RetailEU.Visibility = Visibility.Hidden;
                comboBox_ClassicEU.Visibility = Visibility.Hidden;
                comboBox_RetailUS.Visibility = Visibility.Hidden;
                comboBox_ClassicUS.Visibility = Visibility.Hidden;
            }


            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Validates the form, copies it into stock, refuses a second listing for a region, realm
        /// and faction already in Misc.stocks, then uploads and switches the row to active. The
        /// first check needs a region and a faction selected and a gold text that is neither empty
        /// nor the placeholder.
        /// </summary>
        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (comboBox_Region.SelectedItem == null || comboBox_Faction.SelectedItem == null || tbGold.Text=="" || tbGold.Text == "مقدار گلد" || tbGold.Text == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }

            // Only the realm list that SelectedRealm will read must have a selection. For example,
            // classic checked with Europe needs a ClassicEU selection, and the retail EU list may
            // stay empty.
            if (checkBox_IsClassic.IsChecked == true && comboBox_Region.Text == "اروپا" && comboBox_ClassicEU.SelectedItem == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == false && comboBox_Region.Text == "اروپا" && comboBox_RetailEU.SelectedItem == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == true && comboBox_Region.Text == "امریکا" && comboBox_ClassicUS.SelectedItem == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == false && comboBox_Region.Text == "امریکا" && comboBox_RetailUS.SelectedItem == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }


            // Text is cut to digits by tbGold_TextChanged_1, so this parses a non-negative number.
            // Anything above 2,147,483,647 does not fit and is refused.
            int gold;
            if (!int.TryParse(tbGold.Text, out gold))
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            stock.gold = gold;
            // Classic is sent as the string "1" or "0". Any region other than the Europe label
            // maps to "US"; the checks above have already required a region selection.
            stock.is_classic = (checkBox_IsClassic.IsChecked == true) ? "1" : "0";
            stock.region = (comboBox_Region.Text == "اروپا") ? "EU" : "US";
            stock.server = SelectedRealm();
            stock.faction = comboBox_Faction.Text;

            //ck for already stock

            int duplicates = 0;
            // Counts listings in Misc.stocks with the same region, realm and faction. The classic
            // flag and gold are not part of the match.
            foreach (Stock item in Misc.stocks)
            {
                if (item.region == stock.region && item.server == stock.server && item.faction == stock.faction)
                {
                    duplicates++;
                }
            }

            // A single match is enough to block the upload.
            if (duplicates > 0)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "شما در این ریلم استاک دارید!" } }.ShowDialog();
                return;

            }

            try
            {
                // The reply is expected to be the new listing's id as text. Convert.ToInt32 throws
                // on non-numeric text, and that lands in the catch below like a failed request.
                await GetUpload(stock);
                stock.id = Convert.ToInt32(reply);
                id.Text = Convert.ToString(stock.id);

                // Leaving the "being created" status makes later field edits put the row into edit
                // mode through the change handlers.
                tbStatus.Text = "فعال";
                tbStatus.Foreground = Brushes.GreenYellow;

                // Btns Change 

                btnAccept.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
                // Network errors and an unparsable id both end here. The row keeps its creation
                // state, so Accept can be pressed again.
                new pellevel.TempUI.Error() { tblMessage = { Text = "خطا! لطفا مجددا تلاش کنید." } }.ShowDialog();
            }

        }
        /// <summary>
        /// Strips every character except digits and dots. tbGold_TextChanged_1 applies a stricter
        /// digits-only filter.
        /// </summary>
        private void tbGold_TextChanged(object sender, TextChangedEventArgs e)
        {
           
            if (tbGold != null || tbGold.Text == "مقدار گلد")
            {
                tbGold.Text = Regex.Replace(tbGold.Text, "[^.0-9]", "");
            }
        }
        #region Upload

        /// <summary>
        /// Sends the token and the listing fields as form values to UploadStock.php under Misc.host
        /// and returns the body decoded as UTF-8. The call blocks until the server answers, so in
        /// this code it is reached only through GetUpload on the thread pool.
        /// </summary>
        private string UploadStock(Stock s)
        {
            string url = Misc.host + "/non-wordpress/App/UploadStock.php";
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("token", Credentials._token);
                client.QueryString.Add("region", s.region);
                client.QueryString.Add("classic", s.is_classic);
                client.QueryString.Add("server", s.server);
                client.QueryString.Add("faction", s.faction);
                client.QueryString.Add("gold", s.gold.ToString());


                // The collection built in QueryString is also passed as the POST body. WebClient
                // also appends its QueryString to the address, so the values travel in both the
                // URL and the body.
                Byte[] response = client.UploadValues(url, "POST", client.QueryString);

                return Encoding.UTF8.GetString(response);
            }
        }
        private async Task GetUpload(Stock s)
        {
            // The request runs on the thread pool, so the window stays responsive while it waits.
            // The same holds for GetUploadU and DeleteStock.
            reply = await Task.Run(() => UploadStock(s));
        }
        #endregion

        /// <summary>
        /// A row still being created removes itself from its parent. A saved row restores every
        /// field from stock and leaves edit mode. The row must sit directly in a StackPanel;
        /// otherwise Parent as StackPanel is null and the call throws.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (tbStatus.Text == "در حال ایجاد")
            {
                (Parent as StackPanel).Children.Remove(this);
            }
            else
            {
                // Setting these texts and the checkbox can fire the change handlers, which show
                // Update and Cancel again. The button lines at the end run last, so they decide
                // the final state.
                tbGold.Text = Convert.ToString(stock.gold);
                checkBox_IsClassic.IsChecked = stock.is_classic == "1";
                // Reverses the EU/US mapping of btnAccept_Click; any region other than "EU" shows
                // as the America label.
                comboBox_Region.Text = (stock.region == "EU") ? "اروپا" : "امریکا";
                // Only the realm list matching the restored type and region gets the server name
                // back.
                if (checkBox_IsClassic.IsChecked == true && stock.region == "EU")
                {
                    comboBox_ClassicEU.Text = stock.server;
                }
                else if (checkBox_IsClassic.IsChecked == false && stock.region == "EU")
                {
                    comboBox_RetailEU.Text = stock.server;
                }
                else if (checkBox_IsClassic.IsChecked == true && stock.region == "US")
                {
                    comboBox_ClassicUS.Text = stock.server;
                }
                else
                {
                    comboBox_RetailUS.Text = stock.server;
                }
                comboBox_Faction.Text = stock.faction;
                btnCancel.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Visible;
            }


        }


        /// <summary>
        /// Validates the form, builds a separate Stock with the row's id and posts it to
        /// UpdateStock.php. Only after the request completes does it copy the values into stock and
        /// the gold into the matching Misc.stocks entry.
        /// </summary>
        private async void btnUpdate_Click(object sender, RoutedEventArgs e)
        {

            // These checks compare against the combo boxes' placeholder texts rather than their
            // selections. An empty region text is caught below when SelectedRealm returns an empty
            // string.
            if (comboBox_Region.Text == "سرور" ||
                comboBox_Faction.Text == "فکشن" ||
                tbGold.Text == "" || tbGold.Text == "مقدار گلد" ||
                tbGold.Text == null)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }

            int gold;
            if (checkBox_IsClassic.IsChecked == true && comboBox_ClassicEU.Text == "ریلم خود را انتخاب نمایید")
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            else if (checkBox_IsClassic.IsChecked == false && comboBox_RetailEU.Text == "ریلم خود را انتخاب نمایید")
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }
            // The realm list of the chosen region and type must have a realm, and the gold must fit
            // an int.
            else if (SelectedRealm() == "" || !int.TryParse(tbGold.Text, out gold))
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید!" } }.ShowDialog();
                return;
            }


            // Building s apart from stock keeps the saved values intact if the request throws, so
            // Cancel can still restore them.
            Stock s = new Stock();
            // The id is read from the hidden id TextBlock, which SetST fills from the loaded
            // listing and btnAccept_Click from the new one.
            s.id = Convert.ToInt32(id.Text);
            s.gold = gold;
            s.is_classic = (checkBox_IsClassic.IsChecked == true) ? "1" : "0";
            s.region = (comboBox_Region.Text == "اروپا") ? "EU" : "US";
            s.server = SelectedRealm();
            s.faction = comboBox_Faction.Text;


            try
            {
                // Success is judged only by the request finishing without an exception; reply is
                // not read here.
                await GetUploadU(s);
                tbStatus.Text = "فعال";
                tbStatus.Foreground = Brushes.GreenYellow;
                // Btns Change 

                btnUpdate.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Visible;

                stock.id = Convert.ToInt32(id.Text);
                stock.gold = Convert.ToInt32(tbGold.Text);
                stock.is_classic = (checkBox_IsClassic.IsChecked == true) ? "1" : "0";
                stock.region = (comboBox_Region.Text == "اروپا") ? "EU" : "US";
                stock.server = SelectedRealm();
                stock.faction = comboBox_Faction.Text;

                // Looks up the Misc.stocks entry by id and copies only its gold; the first match
                // returns. If no entry matches, the list is left unchanged.
                for (int i = 0; i < Misc.stocks.Length; i++)
                {
                    if (Misc.stocks[i].id == stock.id)
                    {
                        Misc.stocks[i].gold = stock.gold;
                        return;
                    }
                }

                
            }
            catch (Exception)
            {
                // Because stock was not touched yet, the row keeps its last saved values and the
                // edit buttons stay visible for another try.
                new pellevel.TempUI.Error() { tblMessage = { Text = "خطا! لطفا مجددا تلاش کنید." } }.ShowDialog();
            }
        }
        #region UploadU

        /// <summary>
        /// Same as UploadStock, but it also sends the listing id and posts to UpdateStock.php.
        /// </summary>
        private string UploadStockU(Stock s)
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
                client.QueryString.Add("gold", s.gold.ToString());


                Byte[] response = client.UploadValues(url, "POST", client.QueryString);

                return Encoding.UTF8.GetString(response);
            }
        }
        private async Task GetUploadU(Stock s)
        {
            reply = await Task.Run(() => UploadStockU(s));
        }
        #endregion

        /// <summary>
        /// For a saved row, a new region only switches to edit mode. For a new row, it shows the
        /// realm list of the newly selected region and type. A cleared selection (no added item)
        /// changes nothing.
        /// </summary>
        private void comboBox_Region_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (e.AddedItems.Count == 0)
            {
                return;
            }
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
            else
            {

                // Reads the region from the added item. The items must be ComboBoxItem objects, or
                // the cast throws.
                string region = ((ComboBoxItem)e.AddedItems[0]).Content.ToString();
                if (checkBox_IsClassic.IsChecked == true)
                {

                    if (region == "امریکا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Visible;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }
                    else if (region == "اروپا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Visible;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }

                }
                else
                {
                    if (region == "امریکا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Visible;
                    }
                    else if (region == "اروپا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Visible;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Posts stock's id to RemoveStock.php. Only a reply of exactly "1" removes the row from
        /// its StackPanel. Any other reply, or an exception, shows the retry error and keeps the
        /// row.
        /// </summary>
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await DeleteStock(stock);
                if (reply == "1")
                {
                    (Parent as StackPanel).Children.Remove(this);
                }
                else
                {
                    new pellevel.TempUI.Error() { tblMessage = { Text = "خطا! لطفا مجددا تلاش کنید." } }.ShowDialog();
                }
            }
            catch (Exception)
            {
                new pellevel.TempUI.Error() { tblMessage = { Text = "خطا! لطفا مجددا تلاش کنید." } }.ShowDialog();
            }
        }
        #region DeleteStock
        /// <summary>
        /// Sends only the token and the id; the server needs nothing else to remove a listing.
        /// </summary>
        private string DeleteReq(Stock s)
        {
            string url = Misc.host + "/non-wordpress/App/RemoveStock.php";
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("token", Credentials._token);
                client.QueryString.Add("id", s.id.ToString());

                Byte[] response = client.UploadValues(url, "POST", client.QueryString);

                return Encoding.UTF8.GetString(response);
            }
        }
        private async Task DeleteStock(Stock s)
        {
            reply = await Task.Run(() => DeleteReq(s));
        }
        #endregion

        /// <summary>
        /// Fills the row from stock for a listing that already exists on the server, so the caller
        /// must set stock first. It shows the matching realm list, maps the server status to a
        /// label and leaves Delete as the only action button shown.
        /// </summary>
        public void SetST()
        {
            id.Text = Convert.ToString(stock.id);
            tbGold.Text = Convert.ToString(stock.gold);
            checkBox_IsClassic.IsChecked = stock.is_classic == "1";
            // Same mapping as btnCancel_Click: any region other than "EU" shows as the America
            // label.
            comboBox_Region.Text = (stock.region == "EU") ? "اروپا" : "امریکا";
            if (checkBox_IsClassic.IsChecked==true && stock.region=="EU" )
            {
                comboBox_ClassicEU.Text = stock.server;
                comboBox_ClassicEU.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == false && stock.region == "EU")
            {
                comboBox_RetailEU.Text = stock.server;
                comboBox_RetailEU.Visibility = Visibility.Visible;
            }
            else if (checkBox_IsClassic.IsChecked == true && stock.region == "US")
            {
                comboBox_ClassicUS.Text = stock.server;
                comboBox_ClassicUS.Visibility = Visibility.Visible;
            }
            else 
            {
                comboBox_RetailUS.Text = stock.server;
                comboBox_RetailUS.Visibility = Visibility.Visible;
            }
            
            
            comboBox_Faction.Text = stock.faction;
            // Only "Active" shows as active in green; every other status shows as expired in red.
            if (stock.status == "Active")
            {
                tbStatus.Text = "فعال";
                tbStatus.Foreground = Brushes.GreenYellow;
            }
            else
            {
                tbStatus.Text = "منقضی";
                tbStatus.Foreground = Brushes.Red;
            }
            btnAccept.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Hidden;
            btnDelete.Visibility = Visibility.Visible;
            // Gives the gold text the same foreground that tbGold_GotFocus sets once the
            // placeholder is cleared.
            tbGold.Foreground = Brushes.White;
        }

        /// <summary>
        /// Picking another retail EU realm puts a saved row into edit mode.
        /// </summary>
        private void comboBox_RetailEU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A change in the checkbox's enabled state, not its checked state, also puts a saved row
        /// into edit mode.
        /// </summary>
        private void checkBox_IsClassic_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picking another faction puts a saved row into edit mode.
        /// </summary>
        private void comboBox_Faction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// TextBox selection also changes when the caret moves, so clicking into the gold box of a
        /// saved row shows Update and Cancel.
        /// </summary>
        private void tbGold_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the text of the realm list that matches the region and classic flag, or "" when
        /// the region is neither label. For example, Europe with classic unchecked returns
        /// comboBox_RetailEU.Text. The text may still be a placeholder when no realm was picked.
        /// </summary>
        private string SelectedRealm() 
        {
            string realm;
            if (comboBox_Region.Text=="اروپا")
            {
                realm =(checkBox_IsClassic.IsChecked == true) ? comboBox_ClassicEU.Text : comboBox_RetailEU.Text;
            }
            else if (comboBox_Region.Text == "امریکا")
            {
                realm = (checkBox_IsClassic.IsChecked == true) ? comboBox_ClassicUS.Text : comboBox_RetailUS.Text;
            }
            else
            {
                realm = "";
            }
            return realm;
        }

        /// <summary>
        /// Same logic as comboBox_Region_SelectionChanged, but it reads comboBox_Region.Text. With
        /// neither region label, the visibility of the lists is left as it was.
        /// </summary>
        private void comboBox_Region_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
            {
                btnUpdate.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                
               
                if (checkBox_IsClassic.IsChecked == true)
                {

                    if (comboBox_Region.Text == "امریکا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Visible;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }
                    else if (comboBox_Region.Text == "اروپا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Visible;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }

                }
                else
                {
                    if (comboBox_Region.Text == "امریکا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Hidden;
                        comboBox_RetailUS.Visibility = Visibility.Visible;
                    }
                    else if (comboBox_Region.Text == "اروپا")
                    {
                        comboBox_ClassicUS.Visibility = Visibility.Hidden;
                        comboBox_ClassicEU.Visibility = Visibility.Hidden;
                        comboBox_RetailEU.Visibility = Visibility.Visible;
                        comboBox_RetailUS.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the placeholder on focus so typing starts in an empty box with the normal
        /// foreground.
        /// </summary>
        private void tbGold_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbGold != null && tbGold.Text == "مقدار گلد")
            {
                tbGold.Text = "";
                tbGold.Foreground = Brushes.White;
            }
        }

        /// <summary>
        /// Skips the placeholder so it is not stripped down to an empty string. Otherwise it keeps
        /// only digits, so int.TryParse later never sees a sign, dot or separator. For example,
        /// "1,500g" becomes "1500".
        /// </summary>
        private void tbGold_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            if (tbGold != null && tbGold.Text != "مقدار گلد")
            {
                tbGold.Text = Regex.Replace(tbGold.Text, "[^0-9]", "");
                tbGold.Foreground = Brushes.White;
                // Any gold edit also puts a saved row into edit mode.
                if (tbStatus.Text != "در حال ایجاد" && tbStatus.Text != "غیر فعال")
                {
                    btnUpdate.Visibility = Visibility.Visible;
                    btnDelete.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
