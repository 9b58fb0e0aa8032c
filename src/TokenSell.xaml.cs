/*
 * A WPF window where the user offers codes for sale. They pick a code kind in comboBox_type, a
 * region with rBox_EU or rBox_US, a delivery method with rBox_Email or rBox_Write, and a quantity
 * in txtNum. Each of these handlers reveals the next panel and calls Filled, which ends the form
 * when the matching unit price in Misc._prices is zero. If Filled does not end the form, the
 * handler calls CheckDetails, which stores the total price and a type code in fields. The quantity
 * handler caps the count using the user's done and failed totals and rebuilds one TextBox per
 * code. The CheckBox handlers lock or unlock all inputs and show or hide btnAccept, which posts
 * everything to CreateTokenSell.php on a background task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using pellevel.TempUI;
using System.Net;
using Newtonsoft.Json;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for TokenSell.xaml
    /// </summary>
    public partial class TokenSell : Window
    {
        /// <summary>
        /// Backing field for NumValue and the quantity posted to the server. txtNum_TextChanged
        /// writes it directly through Int32.TryParse, so it can briefly hold an unclamped value
        /// before the handler corrects the text.
        /// </summary>
        private int _numValue;
        /// <summary>
        /// Total price. Only CheckDetails sets it, as unit price times _numValue. It stays 0 until
        /// a full selection has been made, and whatever it holds is what gets posted.
        /// </summary>
        private int price;
        /// <summary>
        /// Kind code sent to the server, such as "eu_basic". Only CheckDetails sets it, so it is
        /// null until a full selection has been made.
        /// </summary>
        private string type;
        /// <summary>
        /// This field initializer runs before the constructor, so Misc.user must already be set.
        /// Integer division: t_done 25000 and t_failed 3000 give 22000 / 1000 + 1 = 23. A negative
        /// difference above -1000 truncates to 0 and gives 1.
        /// </summary>
        private int rank = (Misc.user.t_done - Misc.user.t_failed) / 1000 + 1;
        /// <summary>
        /// Upper bound for the quantity, recomputed from rank in the constructor.
        /// </summary>
        int allowed = 1;

        public int eu_basic_price = 100000;
        public int eu_heroic_price = 100000;
        public int eu_epic_price = 100000;

        public int us_basic_price = 100000;
        public int us_heroic_price = 100000;
        public int us_epic_price = 100000;

        public int us_tPrice = 100000;
        public int eu_tPrice = 100000;

        /// <summary>
        /// Content text of the chosen combo item. CheckDetails and Filled match it against four
        /// fixed strings, and any other value prices nothing.
        /// </summary>
        string selectedCB = "";


        public TokenSell()
        {
            InitializeComponent();
            // The window is not loaded yet, so the TextChanged raised by this assignment stops at
            // the IsLoaded guard and builds no boxes.
            txtNum.Text = _numValue.ToString();

            // The cap grows by 5 for every 10 ranks. Rank 23 gives (23 / 10 + 1) * 5 = 15, and
            // ranks 1 to 9 give 5.
            allowed = ((rank / 10) + 1) * 5;

            // Requires Misc._prices to be loaded before the window is created.
            tbxEmail.Text = Misc._prices.email;

        }

        /// <summary>
        /// Setting the value rewrites txtNum.Text, which raises txtNum_TextChanged. Clamping,
        /// TextBox rebuilding and repricing all happen in that handler, not here.
        /// </summary>
        public int NumValue
        {
            get { return _numValue; }
            set
            {
                _numValue = value;
                txtNum.Text = value.ToString();
            }
        }


        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            // The buttons do no range check of their own. A step below zero or above allowed is
            // corrected when the text change reaches txtNum_TextChanged.
            NumValue++;
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            NumValue--;
        }

        private void txtNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips the TextChanged events raised while the window is still being constructed.
            if (!IsLoaded) { return; }
            if (txtNum == null) { return; }


            // When parsing fails, TryParse leaves _numValue at 0, and writing that back as text
            // re-enters this handler with "0".
            if (Int32.TryParse(txtNum.Text, out _numValue) == false)
                txtNum.Text = _numValue.ToString();

            // Assigning txtNum.Text raises this handler again re-entrantly. For "-3" the text
            // becomes "0", and the nested call sets _numValue to 0, rebuilds and reprices, so the
            // outer call just returns.
            if (Convert.ToInt32(txtNum.Text) < 0)
            {
                txtNum.Text = "0";
                return;
            }

            // With allowed 5 and input "8", the dialog shows and the text becomes "5". The nested
            // call sets _numValue to 5 and builds five boxes. The outer call then resumes with
            // _numValue already 5 and rebuilds the same five.
            if (Convert.ToInt32(txtNum.Text) > allowed)
            {
                new TempUI.Error() { tblMessage = { Text = "امتیاز شما برای این تعداد کافی نیست" } }.ShowDialog();

                txtNum.Text = allowed.ToString();
            }

            // حذف مقادیر قبلی کد های ورودی
            for (int i = SP4a.Children.Count - 1; i > 0; i--)
            {
                // The loop walks backwards so that removals don't shift indexes not yet visited.
                // It stops before index 0, so the first child of SP4a is never removed, and only
                // TextBox children are taken out.
                if (SP4a.Children[i].GetType() == typeof(TextBox))
                {
                    TextBox temp = (TextBox)SP4a.Children[i];
                    SP4a.Children.Remove(temp);
                }
            }

            // ایجاد تکست باکس های مورد نیاز
            for (int i = 0; i < _numValue; i++)
            {
                // Builds one blank code box per unit of _numValue, appended after SP4a's other
                // children. btnAccept later reads them back in this same order.
                TextBox newTbx = new TextBox();
                newTbx.VerticalAlignment = VerticalAlignment.Center;
                newTbx.FontSize = 22;
                newTbx.Height = 35;
                newTbx.Foreground = Brushes.White;
                newTbx.HorizontalAlignment = HorizontalAlignment.Center;
                newTbx.HorizontalContentAlignment = HorizontalAlignment.Center;
                newTbx.Width = 400;
                newTbx.FontFamily = new FontFamily("Impact");
                newTbx.Background = Brushes.Transparent;
                newTbx.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFA200");
                newTbx.BorderThickness = new Thickness(2);
                newTbx.Margin = new Thickness(0, 5, 0, 5);
                newTbx.CaretBrush = Brushes.White;
                SP4a.Children.Add(newTbx);
            }

            // Reveals the next step and reprices for the new quantity.
            SP3.Visibility = Visibility.Visible;
            CheckDetails();
        }

        private void comboBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection only reveals SP1. Later changes also reveal SP2.
            if (SP1.Visibility != Visibility.Visible)
            {
                SP1.Visibility = Visibility.Visible;
                // The cast assumes the combo items are ComboBoxItem elements whose Content gives
                // the strings compared in CheckDetails and Filled.
                ComboBoxItem selectedItem = (ComboBoxItem)e.AddedItems[0];
                this.selectedCB = selectedItem.Content.ToString();
                // When the chosen kind and region have a zero price, Filled has already swapped
                // the form for spEnd, so repricing is skipped.
                if (Filled()) return;
                CheckDetails();
            }
            else
            {
                SP1.Visibility = Visibility.Visible;

                ComboBoxItem selectedItem = (ComboBoxItem)e.AddedItems[0];
                this.selectedCB = selectedItem.Content.ToString();
                if (Filled()) return;
                SP2.Visibility = Visibility.Visible;
                CheckDetails();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a zero quantity. txtNum_TextChanged keeps the value between 0 and allowed,
            // so this is the only lower bound that still needs checking.
            if (_numValue == 0)
            {
                new TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید" } }.ShowDialog();
                return;
            }
            string response = "";

            // The email branch posts method "0" with the tbxBattleTag text. The other branch posts
            // method "1" with the typed codes.
            if (rBox_Email.IsChecked == true)
            {
                if (tbxBattleTag.Text == "")
                {
                    new TempUI.Error() { tblMessage = { Text = "بتل تگ شما خالی است" } }.ShowDialog();
                    return;
                }

                // The text is read here on the UI thread because the control must not be touched
                // inside Task.Run.
                string battleTag = tbxBattleTag.Text;

                try
                {
                    // Hiding both buttons blocks a second submit or a close while the request
                    // runs. Every failure path below makes them visible again.
                    btnAccept.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;
                    await Task.Run(() =>
                   {
                       // WebClient.UploadValues blocks, so it runs on a pool thread. The reply is
                       // copied into the captured response variable, which is read after the await
                       // back on the UI thread.
                       var api_url = Misc.host + "/non-wordpress/App/CreateTokenSell.php";

                       WebClient CreateTokenSell_client = new WebClient();
                       CreateTokenSell_client.QueryString.Add("token", Credentials._token);
                       CreateTokenSell_client.QueryString.Add("method", "0");
                       CreateTokenSell_client.QueryString.Add("type", type);
                       CreateTokenSell_client.QueryString.Add("quantity", _numValue.ToString());
                       // price and type are whatever the most recent CheckDetails call stored.
                       CreateTokenSell_client.QueryString.Add("price", price.ToString());
                       CreateTokenSell_client.QueryString.Add("battle", battleTag);

                       var CreateTokenSell_response = CreateTokenSell_client.UploadValues(api_url, "POST", CreateTokenSell_client.QueryString);

                       //the response
                       var CreateTokenSell_responseString = Encoding.UTF8.GetString(CreateTokenSell_response);
                       response = CreateTokenSell_responseString;
                   });


                    // The server's plain-text reply counts as failure when it is empty or exactly
                    // "0". Any other text counts as success.
                    if (response == "" || response == "0")
                    {
                        new TempUI.Error() { tblMessage = { Text = "خطای مهم. لطفا با پشتیبانی تماس بگیرید!" } }.ShowDialog();
                        btnAccept.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                        return;
                    }

                    // فورم ثبت شورت درست شد
                    BitmapImage theImage = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                    // The Error window doubles as the success dialog by swapping in the success
                    // image. Hide then ShowDialog leaves only the dialog on screen, and Close runs
                    // once the user dismisses it.
                    Error success = new Error();
                    success.img.Source = theImage;
                    success.tblMessage.Text = "از همکاری شما متشکریم! تیم پشتیبانی ما در کمترین زمان ممکن درخواست را بررسی خواهند کرد.";
                    Hide();
                    success.ShowDialog();
                    Close();
                }
                catch (Exception)
                {
                    // Network or HTTP errors thrown inside Task.Run surface at the await and land
                    // here, leaving the form open for another try.
                    new TempUI.Error() { tblMessage = { Text = "خطا در برقراری ارتباط با سرور" } }.ShowDialog();
                    btnAccept.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }
            }

            else
            {
                // The array is sized from the quantity and filled from SP4a's TextBoxes in child
                // order, which matches the order txtNum_TextChanged created them.
                string[] codes = new string[_numValue];
                int index = 0;
                foreach (var item in SP4a.Children)
                {
                    if (item is TextBox)
                    {
                        // Any blank box aborts before the buttons are hidden or anything is sent.
                        if ((item as TextBox).Text == "")
                        {
                            new TempUI.Error() { tblMessage = { Text = "ورودی های خود را چک کنید" } }.ShowDialog();
                            return;
                        }
                        codes[index] = (item as TextBox).Text;
                        index++;
                    }
                }

                try
                {
                    btnAccept.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;
                    await Task.Run(() =>
                    {
                        var api_url = Misc.host + "/non-wordpress/App/CreateTokenSell.php";

                        WebClient CreateTokenSell_client = new WebClient();
                        CreateTokenSell_client.QueryString.Add("token", Credentials._token);
                        CreateTokenSell_client.QueryString.Add("method", "1");
                        CreateTokenSell_client.QueryString.Add("type", type);
                        CreateTokenSell_client.QueryString.Add("quantity", _numValue.ToString());
                        CreateTokenSell_client.QueryString.Add("price", price.ToString());


                        for (int i = 0; i < _numValue; i++)
                        {
                            // Each code is posted under an indexed name: codes[0], codes[1], and
                            // so on up to quantity minus one.
                            var field = string.Format("codes[{0}]", i);
                            CreateTokenSell_client.QueryString.Add(field, codes[i]);
                        }

                        var CreateTokenSell_response = CreateTokenSell_client.UploadValues(api_url, "POST", CreateTokenSell_client.QueryString);

                        //the response
                        var CreateTokenSell_responseString = Encoding.UTF8.GetString(CreateTokenSell_response);
                        response = CreateTokenSell_responseString;
                    });

                    // Same reply check and success handling as the email branch.
                    if (response == "" || response == "0")
                    {
                        new TempUI.Error() { tblMessage = { Text = "خطای مهم. لطفا با پشتیبانی تماس بگیرید!" } }.ShowDialog();
                        btnAccept.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                        return;
                    }

                    // فورم ثبت شورت درست شد
                    BitmapImage theImage = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                    Error success = new Error();
                    success.img.Source = theImage;
                    success.tblMessage.Text = "از همکاری شما متشکریم! تیم پشتیبانی ما در کمترین زمان ممکن درخواست را بررسی خواهند کرد.";
                    Hide();
                    success.ShowDialog();
                    Close();
                }
                catch (Exception)
                {
                    new TempUI.Error() { tblMessage = { Text = "خطا در برقراری ارتباط با سرور" } }.ShowDialog();
                    btnAccept.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }

            }

        }

        /// <summary>
        /// Choosing a region stops here if that region's price for the chosen kind is zero.
        /// Otherwise it reveals SP2 and reprices.
        /// </summary>
        private void rBox_US_Checked(object sender, RoutedEventArgs e)
        {
            if (Filled()) return;
            SP2.Visibility = Visibility.Visible;
            CheckDetails();
        }

        /// <summary>
        /// Same flow as rBox_US_Checked. CheckDetails and Filled read which of the two is checked.
        /// </summary>
        private void rBox_EU_Checked(object sender, RoutedEventArgs e)
        {
            if (Filled()) return;
            SP2.Visibility = Visibility.Visible;
            CheckDetails();
        }

        private void rBox_Email_Checked(object sender, RoutedEventArgs e)
        {
            // Email delivery swaps SP4a for SP4b. SP5 and SP6 are shown by either delivery choice.
            SP4a.Visibility = Visibility.Hidden;
            SP4b.Visibility = Visibility.Visible;
            SP5.Visibility = Visibility.Visible;
            SP6.Visibility = Visibility.Visible;
            CheckDetails();
        }

        private void rBox_Write_Checked(object sender, RoutedEventArgs e)
        {
            // Typed delivery swaps SP4b for SP4a, so the code boxes built in txtNum_TextChanged
            // become visible.
            SP4b.Visibility = Visibility.Hidden;
            SP4a.Visibility = Visibility.Visible;
            SP5.Visibility = Visibility.Visible;
            SP6.Visibility = Visibility.Visible;
            CheckDetails();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Freezes every input that feeds price, type or the posted values, so they cannot
            // change after the box is ticked. btnAccept is made visible only here.
            comboBox_type.IsEnabled = false;
            rBox_Email.IsEnabled = false;
            rBox_EU.IsEnabled = false;
            rBox_US.IsEnabled = false;
            rBox_Write.IsEnabled = false;
            txtNum.IsReadOnly = true;
            cmdDown.IsEnabled = false;
            cmdUp.IsEnabled = false;
            tbxBattleTag.IsReadOnly = true;
            // The code boxes are built at run time, so they are locked by walking SP4a's children.
            foreach (var item in SP4a.Children)
            {
                if (item is TextBox)
                {
                    (item as TextBox).IsReadOnly = true;
                }
            }
            btnAccept.Visibility = Visibility.Visible;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Reverses CheckBox_Checked and hides btnAccept again.
            comboBox_type.IsEnabled = true;
            rBox_Email.IsEnabled = true;
            rBox_EU.IsEnabled = true;
            rBox_US.IsEnabled = true;
            rBox_Write.IsEnabled = true;
            txtNum.IsReadOnly = false;
            cmdDown.IsEnabled = true;
            cmdUp.IsEnabled = true;
            tbxBattleTag.IsReadOnly = false;
            foreach (var item in SP4a.Children)
            {
                if (item is TextBox)
                {
                    (item as TextBox).IsReadOnly = false;
                }
            }
            btnAccept.Visibility = Visibility.Hidden;
        }

        private void CheckDetails()
        {
            // These null guards cover handlers that fire during InitializeComponent, before later
            // named controls are assigned.
            if (comboBox_type == null) return;
            // Nothing is priced while the combo text still equals this fixed literal.
            if (comboBox_type.Text == "نوع کد را انتخاب کنید") return;
            if (rBox_EU == null || rBox_US == null) return;
            // Both a region and a delivery method must be checked before a price is set.
            if (rBox_EU.IsChecked == false && rBox_US.IsChecked == false)
            {
                return;
            }
            if (rBox_Email == null || rBox_Write == null) return;
            if (rBox_Email.IsChecked == false && rBox_Write.IsChecked == false)
            {
                return;
            }
            // Takes the unit price for the kind and region from Misc._prices and multiplies it by
            // _numValue. For example, a unit price of 50000 with quantity 3 gives 150000, shown
            // via "N0" with the current culture's group separator and no decimals. If selectedCB
            // matches none of the four strings, price and type keep their earlier values.
            if (selectedCB == "Game Time")
            {
                if (rBox_EU.IsChecked == true)
                {
                    price = Misc._prices.eu_time * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "eu_gtime";
                    return;
                }
                else if (rBox_US.IsChecked == true)
                {
                    price = Misc._prices.us_time * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "us_gtime";
                    return;
                }
            }
            else if (selectedCB == "Shadowlands - Base edition")
            {
                if (rBox_EU.IsChecked == true)
                {
                    price = Misc._prices.eu_basic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "eu_basic";
                    return;
                }
                else if (rBox_US.IsChecked == true)
                {
                    price = Misc._prices.us_basic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "us_basic";
                    return;
                }
            }
            else if (selectedCB == "Shadowlands - Heroic edition")
            {
                if (rBox_EU.IsChecked == true)
                {
                    price = Misc._prices.eu_heroic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "eu_heroic";
                    return;
                }
                else if (rBox_US.IsChecked == true)
                {
                    price = Misc._prices.us_heroic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "us_heroic";
                    return;
                }
            }
            else if (selectedCB == "Shadowlands - Epic edition")
            {
                if (rBox_EU.IsChecked == true)
                {
                    price = Misc._prices.eu_epic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "eu_epic";
                    return;
                }
                else if (rBox_US.IsChecked == true)
                {
                    price = Misc._prices.us_epic * _numValue;
                    tblPrice.Text = price.ToString("N0");
                    type = "us_epic";
                    return;
                }
            }
        }

        private void tbxEmail_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copies tbxEmail's text to the clipboard on mouse up.
            Clipboard.SetText(tbxEmail.Text);
        }

        /// <summary>
        /// Returns true when the chosen kind and region have a unit price of 0 in Misc._prices. In
        /// that case it hides the form panels and btnAccept and shows spEnd labelled through
        /// tblEnd, and callers then skip CheckDetails.
        /// </summary>
        private bool Filled()
        {
            if (selectedCB == "Game Time")
            {
                if (rBox_EU.IsChecked == true && Misc._prices.eu_time == 0)
                {
                    tblEnd.Text = "Game Time - EU";
                    tblEnd.Visibility = Visibility.Visible;
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
                else if (rBox_US.IsChecked == true && Misc._prices.us_time == 0)
                {
                    tblEnd.Text = "Game Time - US";
                    tblEnd.Visibility = Visibility.Visible;
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
            }
            else if (selectedCB == "Shadowlands - Base edition")
            {
                if (rBox_EU.IsChecked == true && Misc._prices.eu_basic == 0)
                {
                    tblEnd.Text = "Shadowlands Base - EU";
                    tblEnd.Visibility = Visibility.Visible;
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
                else if (rBox_US.IsChecked == true && Misc._prices.us_basic == 0)
                {
                    tblEnd.Text = "Shadowlands Base - US";
                    tblEnd.Visibility = Visibility.Visible;
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
            }
            else if (selectedCB == "Shadowlands - Heroic edition")
            {
                if (rBox_EU.IsChecked == true && Misc._prices.eu_heroic == 0)
                {
                    // The two later kinds set tblEnd.Text but leave tblEnd.Visibility as it was.
                    tblEnd.Text = "Shadowlands Heroic - EU";
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
                else if (rBox_US.IsChecked == true && Misc._prices.us_heroic == 0)
                {
                    tblEnd.Text = "Shadowlands Heroic - US";
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
            }
            else if (selectedCB == "Shadowlands - Epic edition")
            {
                if (rBox_EU.IsChecked == true && Misc._prices.eu_epic == 0)
                {
                    tblEnd.Text = "Shadowlands Epic - EU";
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
                else if (rBox_US.IsChecked == true && Misc._prices.us_epic == 0)
                {
                    tblEnd.Text = "Shadowlands Epic - US";
                    SP2.Visibility = Visibility.Hidden;
                    SP3.Visibility = Visibility.Hidden;
                    SP4a.Visibility = Visibility.Hidden;
                    SP4b.Visibility = Visibility.Hidden;
                    SP5.Visibility = Visibility.Hidden;
                    SP6.Visibility = Visibility.Hidden;
                    btnAccept.Visibility = Visibility.Hidden;
                    spEnd.Visibility = Visibility.Visible;
                    return true;
                }
            }

            // No zero price matched, which also covers no region checked or an unknown selectedCB,
            // so spEnd is hidden and the form carries on.
            spEnd.Visibility = Visibility.Hidden;
            return false;
        }
    }
}
