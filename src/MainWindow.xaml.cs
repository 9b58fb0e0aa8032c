/*
 * Main window of the app. It shows one content section at a time from the side navigation, loads
 * the signed-in account's data into stacked row panels, and keeps those rows current with two
 * timers. Window_Loaded attaches the timer handlers and calls CheckData, which logs in from stored
 * credentials, fetches user, prices, stocks, orders and other lists through the static Misc and
 * Credentials classes, and rebuilds every panel. Afterwards the 5-second QuickCheck and the
 * 30-second SlowCheck match fresh server data against the existing rows by id, updating, adding or
 * removing rows in place. DisableApp and EnableApp stop and start that cycle, and gotData tells
 * EnableApp whether a reload succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using pellevel.TempUI;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Vars
        /// <summary>
        /// Cleared at the start of every CheckData run and set only when a run reaches the end of a
        /// full load. EnableApp reads it after awaiting CheckData, so a failed reload leaves
        /// navigation disabled and both timers stopped.
        /// </summary>
        private bool gotData = false;
        /// <summary>
        /// Drives SlowCheck. Window_Loaded sets its interval to 30 seconds; EnableApp, DisableApp
        /// and btnAddReq_Click stop and start it.
        /// </summary>
        private DispatcherTimer SlowTimer = new DispatcherTimer();
        /// <summary>
        /// Drives QuickCheck every 5 seconds. It is always stopped and started together with
        /// SlowTimer.
        /// </summary>
        private DispatcherTimer QuickTimer = new DispatcherTimer();
        static Mutex mutex;
        /// <summary>
        /// Starts as "home". Each section handler overwrites it with its own key, such as "Buy",
        /// "offers" or "wallet".
        /// </summary>
        private string pItem = "home";
        /// <summary>
        /// Used as the insertion index for new non-special offer rows in QuickCheck, so that rows
        /// added as special stay above them. CheckData resets it and counts every order whose
        /// special field is "1". QuickCheck raises it for each special row it adds, lowers it for
        /// each special row it removes, and sets it to 0 when the order list is empty.
        /// </summary>
        private int SpecialCount = 0;
        #endregion

        #region ControlFuncs
        public MainWindow()
        {
            // Creates the XAML-declared controls. The single-instance check below runs only after
            // this.
            InitializeComponent();

            // The named mutex lets only one instance run at a time. createdNew is false when
            // another process already holds "PelleVel". The mutex is kept in a static field so it
            // stays referenced for as long as the process runs.
            mutex = new Mutex(true, "PelleVel", out bool createdNew);
            // When another process already holds the mutex, this instance shows a modal error and
            // then asks the application to shut down.
            if (!createdNew)
            {
                Error er = new Error
                {
                    tblMessage = { Text = "اپلیکیشن PelleVel قابلیت مالتی باکس ندارد!" }
                };
                // ShowDialog blocks until the user closes the error, so the shutdown request comes
                // after the message has been read.
                er.ShowDialog();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Puts the navigation back to a neutral state. It zeroes the border and clears the
        /// background of the seven side buttons, and hides every content grid, including the home
        /// background BG and the loading grid. Each section handler calls this first and then shows
        /// a single grid and highlights its own button, so only one section is visible at a time.
        /// </summary>
        private void BackColorRet()
        {
            BtnBuy.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnOffers.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnStocks.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnGameTime.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnSettings.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnQuickSell.BorderThickness = new Thickness(0, 0, 0, 0);
            BtnDelivery.BorderThickness = new Thickness(0, 0, 0, 0);
            // Hiding all grids here, LoadGrid included, also ends the loading view when CheckData
            // finishes.
            BuyGrid.Visibility = Visibility.Hidden;
            BG.Visibility = Visibility.Hidden;
            OffersGrid.Visibility = Visibility.Hidden;
            StocksGrid.Visibility = Visibility.Hidden;
            QuickSellGrid.Visibility = Visibility.Hidden;
            GameTimeGrid.Visibility = Visibility.Hidden;
            SettingsGrid.Visibility = Visibility.Hidden;
            UserGrid.Visibility = Visibility.Hidden;
            WalletGrid.Visibility = Visibility.Hidden;
            LoadGrid.Visibility = Visibility.Hidden;
            DeliveryGrid.Visibility = Visibility.Hidden;

            // The wallet and user entries are not in this list because their handlers never
            // highlight a button.
            BtnDelivery.Background = System.Windows.Media.Brushes.Transparent;
            BtnBuy.Background = System.Windows.Media.Brushes.Transparent;
            BtnOffers.Background = System.Windows.Media.Brushes.Transparent;
            BtnStocks.Background = System.Windows.Media.Brushes.Transparent;
            BtnGameTime.Background = System.Windows.Media.Brushes.Transparent;
            BtnSettings.Background = System.Windows.Media.Brushes.Transparent;
            BtnQuickSell.Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Puts the window into its blocked state after a failed load or fetch. The timers stop
        /// first so that no timed refresh runs against the blocked UI. QuickCheck and SlowCheck
        /// also return at once while DisableGrid is visible. The only way back shown here is the
        /// refresh button, which calls EnableApp.
        /// </summary>
        private void DisableApp()
        {
            QuickTimer.Stop();
            SlowTimer.Stop();
            BackColorRet();
            // This overlay's visibility is the flag both periodic checks read to decide whether to
            // skip their work.
            DisableGrid.Visibility = Visibility.Visible;
            nav_pnl.IsEnabled = false;
            TopGrid.IsEnabled = false;
        }
        /// <summary>
        /// Retries a full load from the refresh button. The overlay is swapped for the loading grid
        /// while CheckData runs. Navigation and the timers come back only if that run set gotData.
        /// On failure, CheckData's own catch calls DisableApp, which shows the overlay again.
        /// </summary>
        private async void EnableApp()
        {
            // Stopping the timers first means no periodic check can run while CheckData is
            // clearing and rebuilding the panels.
            QuickTimer.Stop();
            SlowTimer.Stop();
            DisableGrid.Visibility = Visibility.Hidden;
            LoadGrid.Visibility = Visibility.Visible;
            await CheckData();
            if (gotData == true)
            {
                // Hides LoadGrid and all sections. CheckData has already shown BG when it
                // succeeded.
                BackColorRet();
                nav_pnl.IsEnabled = true;
                TopGrid.IsEnabled = true;
                QuickTimer.Start();
                SlowTimer.Start();
            }
            return;

        }

        /// <summary>
        /// Shows the navigation tooltips only while the Tg_Btn menu toggle is unchecked, and hides
        /// all seven while it is checked. BtnBuy_MouseUp detaches this handler from BtnBuy, so
        /// after that the Buy button no longer triggers the switch.
        /// </summary>
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            
            if (Tg_Btn.IsChecked == true)
            {
                tt_Buy.Visibility = Visibility.Hidden;
                tt_Offers.Visibility = Visibility.Hidden;
                tt_Stocks.Visibility = Visibility.Hidden;
                tt_QuickSell.Visibility = Visibility.Hidden;
                tt_settings.Visibility = Visibility.Hidden;
                tt_GameTime.Visibility = Visibility.Hidden;
                tt_Delivery.Visibility = Visibility.Hidden;
            }
            else
            {
                tt_Buy.Visibility = Visibility.Visible;
                tt_Offers.Visibility = Visibility.Visible;
                tt_Stocks.Visibility = Visibility.Visible;
                tt_QuickSell.Visibility = Visibility.Visible;
                tt_settings.Visibility = Visibility.Visible;
                tt_GameTime.Visibility = Visibility.Visible;
                tt_Delivery.Visibility = Visibility.Visible;
            }
        }

        private void Tg_Btn_Unchecked(object sender, RoutedEventArgs e)
        {
            // Restores full opacity of the work area when the menu toggle is cleared.
            WorkGrid.Opacity = 1;
        }

        private void Tg_Btn_Checked(object sender, RoutedEventArgs e)
        {
            // Dims the work area while the menu toggle is checked. The BG and WorkGrid mouse
            // handlers clear the toggle again, and that leads back to the Unchecked handler.
            WorkGrid.Opacity = 0.3;
        }
        private void BG_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the background closes the expanded menu, and Tg_Btn_Unchecked then restores
            // the work area's opacity.
            Tg_Btn.IsChecked = false;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void ListViewItem_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Sets up the periodic refresh and runs the first load. The timers start only when that
        /// load leaves Credentials.loggedIn true.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tick handlers are attached only here, once, before the first load, so a reload
            // by EnableApp after a failed first load has timers to start. EnableApp only stops and
            // starts the timers, so the handlers are never attached twice.
            this.SlowTimer.Tick += new EventHandler(Slow_Tick);
            this.QuickTimer.Tick += new EventHandler(Fast_Tick);
            // Slow refresh period: 30 seconds between SlowCheck runs.
            this.SlowTimer.Interval = new TimeSpan(0, 0, 30);
            // Fast refresh period: 5 seconds between QuickCheck runs.
            this.QuickTimer.Interval = new TimeSpan(0, 0, 5);

            // CheckData handles login itself, and may show the login dialog and retry before it
            // returns.
            await CheckData();

            if (Credentials.loggedIn)
            {
                this.SlowTimer.Start();
                this.QuickTimer.Start();
            }
            else
            {
                // When the first load ends without a login, CheckData runs once more. The timers
                // stay stopped either way on this path.
                await CheckData();
            }



        }

        private void WorkGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Like the BG handler, a click in the work area collapses the menu.
            Tg_Btn.IsChecked = false;
        }

        private void CreateGrid()
        {
            // Builds a Grid that is held only in a local variable.
            Grid gr = new Grid();
        }

        /// <summary>
        /// While logged in, hides this window and opens the Login window.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (Credentials.loggedIn == true)
            {
                Login log = new Login();
                this.Visibility = Visibility.Hidden;
                log.Show();
            }
        }

        /// <summary>
        /// Every section handler follows the same pattern. It resets the navigation, records the
        /// section key in pItem, shows its grid, and paints its button and border with the
        /// highlight colour #404D5B through a BrushConverter.
        /// </summary>
        private void BtnBuy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            pItem = "Buy";
            BuyGrid.Visibility = Visibility.Visible;
            // Removes the tooltip toggle for this button. Removing a handler that is not attached
            // does nothing, so repeated clicks are harmless.
            BtnBuy.MouseEnter -= ListViewItem_MouseEnter;
            var bc = new BrushConverter();
            // BrushConverter parses the hex string into a SolidColorBrush. The cast is needed
            // because ConvertFrom returns object.
            BtnBuy.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnBuy.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");

        }

        private void BtnOffers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            // Section keys are not consistent in case: "Buy" here, lowercase in the other
            // handlers.
            pItem = "offers";
            OffersGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            BtnOffers.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnOffers.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }

        private void BtnStocks_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            pItem = "stocks";
            StocksGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            BtnStocks.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnStocks.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }

        private void BtnQuickSell_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            // Opens the quick-sell list that btnAddQS_Click adds rows to and QuickCheck keeps
            // updated.
            pItem = "quick";
            QuickSellGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            BtnQuickSell.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnQuickSell.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }

        private void BtnGameTime_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            // Opens the game-time list, spgameTime, which holds TokenT rows.
            pItem = "gametime";
            GameTimeGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            BtnGameTime.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnGameTime.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }
        private void BtnSettings_MouseUp(object sender, MouseButtonEventArgs e)
        {

            BackColorRet();
            pItem = "settings";
            // Opens the settings grid, which contains the notification toggle handled by
            // tgbNotification_Checked and tgbNotification_Unchecked.
            SettingsGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            BtnSettings.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnSettings.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }

        private void BtnWallet_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Wallet and user sections show their grid without highlighting any navigation button.
            BackColorRet();
            pItem = "wallet";
            WalletGrid.Visibility = Visibility.Visible;
        }

        private void BtnUser_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            pItem = "user";
            UserGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads the wallet value from the server. The stored username and password are posted as
        /// form fields, the reply is decoded as ASCII, and every character other than a digit or a
        /// dot is stripped. For example, a reply of "balance: 12,500.5" comes back as "12500.5".
        /// UploadValues is a synchronous call, so this method finishes on the calling thread before
        /// its task is returned.
        /// </summary>
        private async Task<String> GetWallet()
        {
            String URL = Misc.host + "/non-wordpress/App/GetWallet.php";
            WebClient webClient = new WebClient();
            // The fields go in the form body alone, so the password stays out of the URL.
            NameValueCollection values = new NameValueCollection();
            values.Add("loginUser", Credentials.username);
            values.Add("loginPass", Credentials.password);
            byte[] responseArray = webClient.UploadValues(URL, "POST", values);
            string responseStr = System.Text.Encoding.ASCII.GetString(responseArray);
            // The character class keeps only 0-9 and '.', so commas, letters, spaces and signs are
            // all removed.
            return System.Text.RegularExpressions.Regex.Replace(responseStr, "[^.0-9]", "");
        }

        /// <summary>
        /// Runs the whole login-and-load sequence and rebuilds every list panel from scratch. If no
        /// credentials are stored, or the server rejects them, the window hides and shows LoginEX,
        /// then this method calls itself again. Repeated rejections loop this way until login
        /// succeeds or the app shuts down. Any exception after a successful login shows its message
        /// and blocks the app. Any other exception shows a generic connection error and blocks the
        /// app.
        /// </summary>
        private async Task CheckData()
        {
            // Cleared first so that any exit before the end of a full load leaves gotData false
            // for EnableApp.
            gotData = false;
            // All seven panels are emptied before anything is fetched, so a reload never
            // duplicates rows. It also means a failed reload leaves the lists empty.
            spDelivery.Children.Clear();
            spInvoice.Children.Clear();
            spOffers.Children.Clear();
            spQuick.Children.Clear();
            spStocks.Children.Clear();
            spWithdraw.Children.Clear();
            spgameTime.Children.Clear();
	    // Reset on every load, before the login attempt.
	    Credentials.mail = false;
            // With no stored credentials, control goes to the else branch at the bottom, which
            // opens LoginEX and retries.
            if (Credentials.CheckRegistry()) // if there is something in registry
            {
                Credentials.ReadFromRegistry();

                try
                {
                    // Login sets Credentials.loggedIn and Credentials.Response. Both are read
                    // right after this call to choose the branch.
                    Credentials.Login();
                    if (Credentials.loggedIn)
                    {
                        try
                        {
                            // GetUser runs on a pool thread. The await returns to the UI thread,
                            // so the text boxes below can be written safely.
                            await Task.Run(() => UserFetch());
                            tbxEmail.Text = Misc.user.email;
                            tbUsername.Text = Misc.user.name;
                            tbxPhone.Text = Misc.user.phone;
                            tbxCardNo.Text = Misc.user.bank_card;
                            tbxShaba.Text = Misc.user.bank_shaba;
                            tbxFullName.Text = Misc.user.fullname;
                            // Status -1 ends the app once the modal message is closed.
                            if (Misc.user.status == -1)
                            {
                                Error er = new Error
                                {
                                    tblMessage = { Text = "حساب شما به علت عدم رعایت قوانین ووجی شاپ مسدود شده است. در صورت وجود هرگونه سوال با پشتیبانی تماس بگیرید.", FontSize = 20 }
                                    
                                };
                                er.ShowDialog();
                                Application.Current.Shutdown();
                            }
                            tbxPhone.Text = Misc.user.phone;
                            tbxEmail.Text = Misc.user.email;
                            // Status 1 unlocks the support indicator, the identity details and the
                            // confirmed label. Any other status hides the rank and offers the
                            // change-details button instead.
                            if (Misc.user.status == 1)
                            {
                                // is_on chooses between the active icon at full opacity and the
                                // grey icon at 0.55 opacity, each with its own tooltip.
                                if (Misc.user.is_on == 1)
                                {
                                    img_Alert.Opacity = 1;
                                    img_Alert.Source = new BitmapImage(new Uri("/Assets/Active.png", UriKind.Relative));
                                    tt_Alert.Content = "پشتیبانی آنلاین است";
                                }
                                else
                                {
                                    img_Alert.Source = new BitmapImage(new Uri("/Assets/Gray.png", UriKind.Relative));
                                    img_Alert.Opacity = 0.55;
                                    tt_Alert.Content = "پشتیبانی آفلاین است";
                                }


                                tbxFullName.Text = Misc.user.fullname;
                                tbxCardNo.Text = Misc.user.bank_card;
                                tbxShaba.Text = Misc.user.bank_shaba;
                                btnChangeUserDetails.Visibility = Visibility.Hidden;
                                tblConfirmedUser.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                tbRank.Visibility = Visibility.Hidden;
                                btnChangeUserDetails.Visibility = Visibility.Visible;
                            }
                            // Rank is the net completed count per thousand, plus one. With integer
                            // fields, 2500 done and 300 failed gives (2500 - 300) / 1000 = 2, so
                            // the rank is 3. Below 1000 net the rank is 1.
                            tbRank.Text = ((Misc.user.t_done - Misc.user.t_failed) / 1000 + 1).ToString();
                            img_Alert.Visibility = Visibility.Visible;
                            tblNews.Text = Misc._news;
                            // The balance is converted to Int32 and shown with group separators
                            // and no decimals, for example 1234567 as "1,234,567" under an en-US
                            // culture.
                            tbWallet.Text = String.Format("{0:n0}", Convert.ToInt32(Misc.user.balance));

                            // Prices are always fetched, but they are written to the price blocks
                            // only for status 1 users.
                            await Task.Run(() => Misc.GetPrices());

                            if (Misc.user.status == 1)
                            {

                                // "N0" rounds to whole numbers and adds group separators.
                                tblEUBasic.Text = Misc._prices.eu_basic.ToString("N0");
                                tblUSBasic.Text = Misc._prices.us_basic.ToString("N0");
                                tblEUEpic.Text = Misc._prices.eu_epic.ToString("N0");
                                tblUSEpic.Text = Misc._prices.us_epic.ToString("N0");

                                tblEUHeroic.Text = Misc._prices.eu_heroic.ToString("N0");
                                tblUSHeroic.Text = Misc._prices.us_heroic.ToString("N0");
                                tblEUGameTime.Text = Misc._prices.eu_time.ToString("N0");
                                tblUSGameTime.Text = Misc._prices.us_time.ToString("N0");
                            }
                            // FetchStocksWOrders fills Misc.stocks and is followed directly by
                            // reading Misc._orders. This method makes no separate call to fetch
                            // orders.
                            await Task.Run(() => GetStocks());
                            foreach (Stock st in Misc.stocks)
                            {
                                StockT stt = new StockT();
                                stt.stock.id = st.id;
                                stt.stock.region = st.region;
                                stt.stock.status = st.status;
                                stt.stock.is_classic = st.is_classic;
                                stt.stock.server = st.server;
                                stt.stock.faction = st.faction;
                                stt.stock.gold = st.gold;
                                stt.SetST();
                                // Each row is inserted at index 0, so the panel ends up in reverse
                                // fetch order, with the last stock on top.
                                spStocks.Children.Insert(0, stt);
                            }

                            // Recounted from zero because spOffers was cleared above. QuickCheck
                            // relies on this count as its insertion index.
                            SpecialCount = 0;
                            foreach (Order order in Misc._orders)
                            {
                                OfferT offt = new OfferT();
                                offt.order.character_name = order.character_name;
                                offt.order.amount = order.amount;
                                offt.order.date = order.date;
                                offt.order.server = order.server;
                                offt.order.region = order.region;
                                offt.order.faction = order.faction;
                                offt.order.filled = order.filled;
                                offt.order.id = order.id;
                                offt.order.status = order.status;
                                offt.order.ppu = order.ppu;
                                offt.order.is_classic = order.is_classic;
                                offt.order.method = order.method;
                                offt.order.special = order.special;
                                if(order.special == "1")
                                {
                                    SpecialCount++;
                                }
                                offt.SetOrder();
                                spOffers.Children.Insert(0, offt);
                            }

                            // The null check is needed because this collection may be null after
                            // the fetch. QuickCheck makes the same check.
                            await Task.Run(() => Misc.GetQuickSells());
                            if (Misc._quickSells != null)
                            {
                                foreach (QuickSell qs in Misc._quickSells)
                                {
                                    // An "Active" quick sell does not become a row. It opens a
                                    // modal Quick dialog right away, and the load waits until each
                                    // dialog is closed.
                                    if(qs.status == "Active")
                                    {
                                        Quick quick = new Quick();
                                        quick.qs.amount = qs.amount;
                                        quick.qs.character_name = qs.character_name;
                                        quick.qs.date = qs.date;
                                        quick.qs.faction = qs.faction;
                                        quick.qs.id = qs.id;
                                        quick.qs.is_classic = qs.is_classic;
                                        quick.qs.method = qs.method;
                                        quick.qs.price = qs.price;
                                        quick.qs.region = qs.region;
                                        quick.qs.server = qs.server;
                                        quick.qs.status = qs.status;
                                        quick.qs.user = qs.user;
                                        // The timer text starts as a placeholder, to be updated
                                        // inside the dialog.
                                        quick.tblTime.Text = "--:--";
                                        quick.SetQuickSell();
                                        quick.ShowDialog();
                                    }
                                    else
                                    {
                                        // Every quick sell with another status becomes a
                                        // QuickSellT row at the top of spQuick, where QuickCheck
                                        // later finds it by id.
                                        QuickSellT stt = new QuickSellT();
                                        stt.qs.amount = qs.amount;
                                        stt.qs.character_name = qs.character_name;
                                        stt.qs.date = qs.date;
                                        stt.qs.faction = qs.faction;
                                        stt.qs.id = qs.id;
                                        stt.qs.is_classic = qs.is_classic;
                                        stt.qs.method = qs.method;
                                        stt.qs.price = qs.price;
                                        stt.qs.region = qs.region;
                                        stt.qs.server = qs.server;
                                        stt.qs.status = qs.status;
                                        stt.qs.user = qs.user;
                                        stt.SetST();
                                        this.spQuick.Children.Insert(0, stt);
                                    }
                                }
                            }

                            await Task.Run(() => Misc.GetActiveSubOffer());
                            // A pending sub-offer opens a modal dialog that blocks the rest of the
                            // load. Its order fields come from Misc.activeOrder, while is_classic,
                            // the sub id and the amount come from Misc.subOffer.
                            if (Misc.subOffer != null)
                            {
                                SubOffer suboffer = new SubOffer();
                                suboffer.order.character_name = Misc.activeOrder.character_name;
                                suboffer.order.amount = Misc.activeOrder.amount;
                                suboffer.order.date = Misc.activeOrder.date;
                                suboffer.order.server = Misc.activeOrder.server;
                                suboffer.order.region = Misc.activeOrder.region;
                                suboffer.order.faction = Misc.activeOrder.faction;
                                suboffer.order.filled = Misc.activeOrder.filled;
                                suboffer.order.id = Misc.activeOrder.id;
                                suboffer.order.ppu = Misc.activeOrder.ppu;
                                suboffer.order.is_classic = Misc.subOffer.is_classic;
                                suboffer.order.method = Misc.activeOrder.method;
                                suboffer.tblTime.Text = "--:--";
                                suboffer.subid = Misc.subOffer.id;
                                suboffer.amount = Misc.subOffer.amount;
                                suboffer.SetSubOffer();
                                suboffer.ShowDialog();
                            }


                            // Invoices, withdrawals, deliveries and tokens are read straight from
                            // the Misc collections here. Each row is built and then inserted at
                            // the top, like the stock rows.
                            foreach (InvoiceC ic in Misc._invoices)
                            {
                                Invoice inv = new Invoice();
                                inv.invoice.amount = ic.amount;
                                inv.invoice.date = ic.date;
                                inv.invoice.id = ic.id;
                                inv.invoice.status = ic.status;
                                inv.SetInvoice();
                                spInvoice.Children.Insert(0, inv);
                            }

                            foreach (Withdraw wd in Misc._withdrawals)
                            {
                                WithdrawT wt = new WithdrawT();
                                wt.withdraw.amount = wd.amount;
                                wt.withdraw.id = wd.id;
                                wt.withdraw.status = wd.status;
                                wt.withdraw.date = wd.date;
                                wt.SetWithdraw();
                                spWithdraw.Children.Insert(0, wt);
                            }
                            foreach (Delivery dl in Misc.deliveries)
                            {
                                DeliveryT dt = new DeliveryT();
                                dt.delivery.id = dl.id;
                                dt.delivery.is_qs = dl.is_qs;
                                dt.delivery.subid = dl.subid;
                                dt.delivery.user = dl.user;
                                dt.delivery.status = dl.status;
                                dt.delivery.time = dl.time;
                                dt.SetDelivery();
                                spDelivery.Children.Insert(0, dt);
                            }

                            // Token rows fill the game-time panel. btnAddReq_Click counts them
                            // when it limits new requests.
                            foreach (Token to in Misc._tokens)
                            {
                                TokenT tt = new TokenT();
                                tt.token.battle_tag = to.battle_tag;
                                tt.token.id = to.id;
                                tt.token.price = to.price;
                                tt.token.quantity = to.quantity;
                                tt.token.status = to.status;
                                tt.token.time = to.time;
                                tt.token.type = to.type;
                                tt.token.details = to.details;
                                tt.SetToken();
                                spgameTime.Children.Insert(0, tt);
                            }
                            // Hides the loading grid and every section, then shows the home
                            // background. After this, gotData marks the load as complete for
                            // EnableApp.
                            BackColorRet();
                            BG.Visibility = Visibility.Visible;
                            gotData = true;
                            return;
                        }
                        catch (Exception e)
                        {
                            // Any failure after a successful login shows the exception's own
                            // message and blocks the app. gotData stays false here.
                            Error er = new Error();
                            er.tblMessage.Text = e.Message;
                            DisableApp();
                            er.ShowDialog();
                        }
                        

                    }
                    else
                    {
                        // "Version!" as the login response means the client is outdated, and the
                        // app shuts down after the message.
                        if (Credentials.Response == "Version!")
                        {
                            Error er = new Error();
                            er.tblMessage.Text = "لطفا نسخه جدید اپلیکیشن را نصب کنید!";
                            DisableApp();
                            er.ShowDialog();
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            // Any other rejected login hides this window while LoginEX is open
                            // modally. The window then reappears and the whole load runs again.
                            LoginEX LEx = new LoginEX();
                            this.Visibility = Visibility.Hidden;
                            LEx.ShowDialog();
                            this.Visibility = Visibility.Visible;
                            await CheckData();
                        }
                    }
                }
                catch (Exception e)
                {

                    // This outer handler covers failures in ReadFromRegistry and Login, and also
                    // any exception that escapes a recursive CheckData call. It always shows the
                    // same generic connection message.
                    Error er = new Error();
                    er.tblMessage.Text = "خطا در برقراری ارتباط با سرور!";
                    DisableApp();
                    er.ShowDialog();
                }

            }
            else
            {
                // With nothing stored, the user signs in through LoginEX, and the load then
                // retries through the same recursion as a rejected login.
                LoginEX LEx = new LoginEX();
                this.Visibility = Visibility.Hidden;
                LEx.ShowDialog();
                this.Visibility = Visibility.Visible;
                await CheckData();
            }
        }

        private async Task UserFetch()
        {
            // Filling Misc.user is left to GetUser. CheckData runs this wrapper on a pool thread.
            await Misc.user.GetUser();
        }

        private void btnChangeUserDetails_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a web address opens it in the default browser. The button is
            // visible only while the user's status is not 1.
            Process.Start("https://pellevel.example/%d8%a7%d8%ad%d8%b1%d8%a7%d8%b2-%d9%87%d9%88%db%8c%d8%aa/");
        }

        private void btnAddStock_Click(object sender, RoutedEventArgs e)
        {
            // Adds an empty stock row at the top. The row has no id yet, and CheckData clears it
            // on the next reload.
            StockT st = new StockT();
            spStocks.Children.Insert(0, st);

        }
        private async Task GetStocks()
        {
            // Wrapper so the fetch can be awaited and passed to Task.Run.
            await Misc.FetchStocksWOrders();
            return;
        }
        private async Task GetOrders()
        {
            await Misc.FetchOrders();
            return;
        }
        private async void GetStocksAsync()
        {
        }

        private void TopGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Checks three conditions in order before adding a blank quick-sell row, and stops at the
        /// first that fails. The first is the daily quick-sell switch Misc.qs_on, the second is the
        /// server's is_on flag, and the third is the number of rows already in spQuick. The count
        /// includes rows of any status. With one existing row a second can be added, and with two
        /// the request is refused.
        /// </summary>
        private void btnAddQS_Click(object sender, RoutedEventArgs e)
        {
            if (Misc.qs_on == 0)
            {
                Error er = new Error();
                er.tblMessage.Text = "سقف خرید امروز پر شده است";
                er.ShowDialog();
                return;
            }
            if(Misc.user.is_on == 0)
            {
                Error er = new Error();
                er.tblMessage.Text = "هم اکنون خارج از تایم کاری PelleVel می باشد";
                er.ShowDialog();
                return;
            }
            if(spQuick.Children.Count > 1)
            {
                Error er = new Error();
                er.tblMessage.Text = "لطفا درخواست های قبلی را حذف نموده یا منتظر نتیجه آن باشید!";
                er.ShowDialog();
                return;
            }
            // The new row goes at the top. QuickCheck updates only rows whose id matches a fetched
            // quick sell.
            QuickSellT st = new QuickSellT();
            spQuick.Children.Insert(0, st);
            return;
        }

        private void TopGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove may only be called while the left button is down, which is why this check
            // guards it. Holding the button and moving the pointer over TopGrid moves the
            // borderless window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnWithdraw_Click(object sender, RoutedEventArgs e)
        {
            // Withdrawals need status 1. Any other status shows an error and stops here.
            if(Misc.user.status != 1)
            {
                Error er = new Error();
                er.tblMessage.Text = "برای برداشت وجه باید احراز هویت کرده باشید!";
                er.ShowDialog();
                return;
            }
            // The withdrawal dialog is modal. New withdrawals appear in spWithdraw only when
            // SlowCheck or a reload brings them in.
            WithdrawUI withdrawUI = new WithdrawUI();
            withdrawUI.ShowDialog();
        }

        private void BtnDelivery_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BackColorRet();
            pItem = "delivery";
            DeliveryGrid.Visibility = Visibility.Visible;
            var bc = new BrushConverter();
            // Same highlight colour as every other navigation button.
            BtnDelivery.Background = (Brush)bc.ConvertFrom("#404D5B");
            BtnDelivery.BorderBrush = (Brush)bc.ConvertFrom("#404D5B");
        }

        private void tgbNotification_Checked(object sender, RoutedEventArgs e)
        {
            // Misc.Notify gates the popups for new offers, quick sells turning "Ready", and
            // delivery results. Token results and quick-sell rejections still pop up when it is
            // off.
            Misc.Notify = true;
        }

        private void tgbNotification_Unchecked(object sender, RoutedEventArgs e)
        {
            Misc.Notify = false;
        }

        private void tgbNotification_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Fast periodic sync of offers and quick sells, run every 5 seconds from Fast_Tick. It
        /// does nothing while Misc.timer is false or the app is blocked. It fetches stocks with
        /// orders and then quick sells, and matches offer rows to Misc._orders by id. Matching rows
        /// are updated, new orders get new rows, and rows whose order has gone are removed.
        /// Existing quick-sell rows are then updated, with popups on status changes.
        /// </summary>
        private async void QuickCheck()
        {
            if (Misc.timer == false || DisableGrid.Visibility == Visibility.Visible)
                return;

            // A failed fetch blocks the app. DisableApp stops both timers, so no further ticks run
            // until EnableApp.
            try
            {
                await Task.Run(() => Misc.FetchStocksWOrders());
                await Task.Run(() => Misc.GetQuickSells());
            }
            catch(Exception)
            {
                DisableApp();
            }
            // For each fetched order, the panel is scanned for a row with the same id. A match has
            // every field copied across and is redrawn by SetOrder, and the scan stops there.
            foreach (Order or in Misc._orders)
            {
                bool need2Add = true;
                int[] idList = new int[0];
                foreach (object obj in spOffers.Children)
                {
                    if (obj is OfferT && or.id == ((obj as OfferT).order.id))
                    {
                        (obj as OfferT).order.character_name = or.character_name;
                        (obj as OfferT).order.amount = or.amount;
                        (obj as OfferT).order.date = or.date;
                        (obj as OfferT).order.server = or.server;
                        (obj as OfferT).order.region = or.region;
                        (obj as OfferT).order.faction = or.faction;
                        (obj as OfferT).order.filled = or.filled;
                        (obj as OfferT).order.status = or.status;
                        (obj as OfferT).order.id = or.id;
                        (obj as OfferT).order.ppu = or.ppu;
                        (obj as OfferT).order.is_classic = or.is_classic;
                        (obj as OfferT).order.method = or.method;
                        (obj as OfferT).order.special = or.special;
                        (obj as OfferT).SetOrder();
                        need2Add = false;
                        break;
                    }
                }

                // An order with no row gets one. A special order goes to the very top and raises
                // SpecialCount. Any other order goes at index SpecialCount, just below the special
                // rows. For example, with panel [S1, S2, N1] and SpecialCount 2, a new normal
                // offer lands at index 2, before N1. A new special offer lands at index 0, and
                // SpecialCount becomes 3.
                if (need2Add)
                {
                    OfferT offt = new OfferT();
                    offt.order.character_name = or.character_name;
                    offt.order.amount = or.amount;
                    offt.order.date = or.date;
                    offt.order.server = or.server;
                    offt.order.region = or.region;
                    offt.order.faction = or.faction;
                    offt.order.filled = or.filled;
                    offt.order.id = or.id;
                    offt.order.status = or.status;
                    offt.order.ppu = or.ppu;
                    offt.order.is_classic = or.is_classic;
                    offt.order.method = or.method;
                    offt.order.special = or.special;
                    offt.SetOrder();
                    if(or.special == "1")
                    {
                        this.spOffers.Children.Insert(0, offt);
                        SpecialCount++;
                    }
                    else
                        spOffers.Children.Insert(SpecialCount, offt);
                    // Each newly added offer raises a popup naming its region, server and faction,
                    // but only when notifications are on.
                    if(Misc.Notify)
                    {
                        PopUp pop = new PopUp();
                        pop.tbltitle.Text = "پیشنهاد جدید";
                        pop.tblNotif.Text = or.region + " - " + or.server + " - " + or.faction;
                        pop.Show();
                    }
                }
            }

            // Rows to delete are collected first and removed afterwards. Removing from
            // spOffers.Children while enumerating it would throw an InvalidOperationException.
            List<UIElement> toRemove = new List<UIElement>();
            foreach (object obj in spOffers.Children)
            {
                if(obj is OfferT)
                {
                    // A row is gone when no fetched order has its id. With an empty order list
                    // every offer row qualifies.
                    bool gone = true;
                    foreach (Order order in Misc._orders)
                    {
                        if ((obj as OfferT).order.id == order.id)
                        {
                            gone = false;
                            break;
                        }
                    }
                    if (gone)
                    {
                        toRemove.Add(obj as OfferT);
                    }
                }
            }

            foreach (UIElement el in toRemove)
            {
                // A special row that goes takes its place in SpecialCount with it.
                if ((el as OfferT).order.special == "1")
                {
                    SpecialCount--;
                }
                this.spOffers.Children.Remove(el);
            }

            // An empty order list clears the panel outright, including any non-offer children, and
            // resets the special count to match.
            if(Misc._orders.Length == 0)
            {
                this.spOffers.Children.Clear();
                SpecialCount = 0;
            }
            // Without quick-sell data the method ends here, and the quick-sell rows are left as
            // they are.
            if (Misc._quickSells == null)
                return;

            // Only quick sells that already have a row are updated. New ones are not added here;
            // they come in through CheckData or btnAddQS_Click.
            foreach (QuickSell qs in Misc._quickSells)
            {
                foreach (object obj in spQuick.Children)
                {
                    if (obj is QuickSellT && (obj as QuickSellT).qs.id == qs.id)
                    {
                        // Both branches copy every field and redraw the row. The else branch runs
                        // only when the status has changed, and it alone raises notifications.
                        if ((obj as QuickSellT).qs.status == qs.status)
                        {
                            (obj as QuickSellT).qs.amount = qs.amount;
                            (obj as QuickSellT).qs.character_name = qs.character_name;
                            (obj as QuickSellT).qs.date = qs.date;
                            (obj as QuickSellT).qs.faction = qs.faction;
                            (obj as QuickSellT).qs.id = qs.id;
                            (obj as QuickSellT).qs.is_classic = qs.is_classic;
                            (obj as QuickSellT).qs.method = qs.method;
                            (obj as QuickSellT).qs.price = qs.price;
                            (obj as QuickSellT).qs.region = qs.region;
                            (obj as QuickSellT).qs.server = qs.server;
                            (obj as QuickSellT).qs.status = qs.status;
                            (obj as QuickSellT).qs.user = qs.user;
                            (obj as QuickSellT).SetST();
                        }
                        else
                        {
                            (obj as QuickSellT).qs.amount = qs.amount;
                            (obj as QuickSellT).qs.character_name = qs.character_name;
                            (obj as QuickSellT).qs.date = qs.date;
                            (obj as QuickSellT).qs.faction = qs.faction;
                            (obj as QuickSellT).qs.id = qs.id;
                            (obj as QuickSellT).qs.is_classic = qs.is_classic;
                            (obj as QuickSellT).qs.method = qs.method;
                            (obj as QuickSellT).qs.price = qs.price;
                            (obj as QuickSellT).qs.region = qs.region;
                            (obj as QuickSellT).qs.server = qs.server;
                            (obj as QuickSellT).qs.status = qs.status;
                            (obj as QuickSellT).qs.user = qs.user;
                            (obj as QuickSellT).SetST();
                            // A change to "Ready" pops up only when notifications are on. A change
                            // to "Rejected" always pops up.
                            if (qs.status == "Ready")
                            {
                                if (Misc.Notify)
                                {
                                    PopUp pop = new PopUp
                                    {
                                        tbltitle = { Text = "فروش سریع" },
                                        tblNotif = { Text = "آیا برای تحویل گلد آماده اید؟" }
                                    };
                                    pop.Show();
                                }
                            }
                            else if (qs.status == "Rejected")
                            {
                                PopUp QSpop = new PopUp();
                                QSpop.tbltitle.Text = "فروش سریع";
                                QSpop.tblNotif.Text = "متاسفانه فروش سریع گلد شما تایید نشد!";
                                QSpop.Show();
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Slow periodic sync, run every 30 seconds from Slow_Tick, and skipped under the same
        /// conditions as QuickCheck. It refreshes the user, enforces the version and
        /// blocked-account checks, and updates the support indicator, wallet, rank and identity
        /// fields. It then merges invoices, withdrawals, tokens and deliveries into their panels by
        /// id, and finally refreshes prices. Rows are only added or updated here, never removed.
        /// </summary>
        private async void SlowCheck()
        {
            
            if (Misc.timer == false || DisableGrid.Visibility == Visibility.Visible)
                return;

            // The status is captured before the refresh so that a change from 0 to 1 can be
            // detected below.
            int previousStatus = Misc.user.status;
            try
            {
                await Task.Run(() => Misc.user.GetUser());

                // A false version flag after GetUser means the client must be updated, and the app
                // shuts down.
                if (!Misc.user.version)
                {
                    Error er = new Error();
                    er.tblMessage.Text = "لطفا نسخه جدید اپلیکیشن را نصب کنید!";
                    DisableApp();
                    er.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
            catch(Exception)
            {
                // A failed user fetch blocks the app, but the checks below still run on whatever
                // Misc.user already holds.
                DisableApp();
            }
            // Status -1 shows a message and then shuts the app down.
            if (Misc.user.status == -1)
            {
                Error er = new Error
                {
                    tblMessage = { Text = "حساب شما به علت عدم رعایت قوانین مسدود شده است. در صورت وجود هرگونه سوال با پشتیبانی تماس بگیرید.", FontSize = 20 }
                };
                er.ShowDialog();
                Application.Current.Shutdown();
            }
            // A one-time notice and label swap when verification goes from status 0 to 1 between
            // two ticks.
            if (Misc.user.status == 1 && previousStatus == 0)
            {
                PopUp pop = new PopUp();
                pop.tbltitle.Text = "PelleVel";
                pop.tblNotif.Text = "کاربر گرامی احراز هویت شما با موفقیت انجام شد.";
                pop.Show();

                btnChangeUserDetails.Visibility = Visibility.Hidden;
                tblConfirmedUser.Visibility = Visibility.Visible;
            }
            // The support indicator changes only for status 1 users. For other statuses it keeps
            // its last state.
            if (Misc.user.is_on == 1 && Misc.user.status == 1)
            {
                img_Alert.Opacity = 1;
                img_Alert.Source = new BitmapImage(new Uri("/Assets/Active.png", UriKind.Relative));
                tt_Alert.Content = "پشتیبانی آنلاین است";
            }
            else if(Misc.user.is_on == 0 && Misc.user.status == 1)
            {
                img_Alert.Source = new BitmapImage(new Uri("/Assets/Gray.png", UriKind.Relative));
                img_Alert.Opacity = 0.55;
                tt_Alert.Content = "پشتیبانی آفلاین است";
            }

            tbWallet.Text = String.Format("{0:n0}", Convert.ToInt32(Misc.user.balance));
            // Same rank formula as CheckData: net completed divided by 1000, plus one.
            tbRank.Text = ((Misc.user.t_done - Misc.user.t_failed) / 1000 + 1).ToString();


            tbxFullName.Text = Misc.user.fullname;
            tbxCardNo.Text = Misc.user.bank_card;
            tbxShaba.Text = Misc.user.bank_shaba;



            // An existing invoice row is rewritten only when its status differs. The inner loop
            // has no break and scans the whole panel. Invoices with no row are added at the top.
            foreach (InvoiceC ic in Misc._invoices)
            {
                bool need = true;
                foreach (object obj in spInvoice.Children)
                {
                    if (obj is Invoice && (ic.id == (obj as Invoice).invoice.id))
                    {
                        need = false;
                        if (ic.status != (obj as Invoice).invoice.status)
                        {
                            (obj as Invoice).invoice.amount = ic.amount;
                            (obj as Invoice).invoice.date = ic.date;
                            (obj as Invoice).invoice.id = ic.id;
                            (obj as Invoice).invoice.status = ic.status;
                            (obj as Invoice).SetInvoice();
                        }
                    }
                }
                if (need)
                {
                    Invoice inv = new Invoice();
                    inv.invoice.amount = ic.amount;
                    inv.invoice.date = ic.date;
                    inv.invoice.id = ic.id;
                    inv.invoice.status = ic.status;
                    inv.SetInvoice();
                    spInvoice.Children.Insert(0, inv);
                }

            }

            // Withdrawal rows are rewritten on every tick whether or not anything changed. Unknown
            // ids get a new row at the top.
            foreach (Withdraw wd in Misc._withdrawals)
            {
                bool need = true;
                foreach (object obj in spWithdraw.Children)
                {
                    if (obj is WithdrawT && (obj as WithdrawT).withdraw.id == wd.id)
                    {
                        need = false;
                        (obj as WithdrawT).withdraw.amount = wd.amount;
                        (obj as WithdrawT).withdraw.id = wd.id;
                        (obj as WithdrawT).withdraw.status = wd.status;
                        (obj as WithdrawT).withdraw.date = wd.date;
                        (obj as WithdrawT).SetWithdraw();
                    }
                }
                if (need)
                {
                    WithdrawT wt = new WithdrawT();
                    wt.withdraw.amount = wd.amount;
                    wt.withdraw.id = wd.id;
                    wt.withdraw.status = wd.status;
                    wt.withdraw.date = wd.date;
                    wt.SetWithdraw();
                    spWithdraw.Children.Insert(0, wt);
                }
            }

            // Token rows are matched by id and rewritten only when the status changes. The scan
            // stops at the first match. Before the match, every row with a non-empty status is
            // made visible as the scan passes it.
            foreach (Token to in Misc._tokens)
            {
                bool need = true;
                foreach (object obj in spgameTime.Children)
                {
                    if (obj is TokenT)
                    {
                        if ((obj as TokenT).token.id == to.id)
                        {
                            if ((obj as TokenT).token.status != to.status)
                            {
                                (obj as TokenT).token.id = to.id;
                                (obj as TokenT).token.price = to.price;
                                (obj as TokenT).token.type = to.type;
                                (obj as TokenT).token.status = to.status;
                                (obj as TokenT).token.time = to.time;
                                (obj as TokenT).token.user = to.user;
                                (obj as TokenT).token.details = to.details;
                                (obj as TokenT).SetToken();
                                // Result popups for tokens ignore Misc.Notify and fire on every
                                // change to "Complete" or "Reject".
                                if (to.status == "Complete")
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "کد(های) شما به فروش رفت";
                                    pop.Show();
                                }
                                else if (to.status == "Reject")
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "متاسفانه کد(های) شما رد شد";
                                    pop.Show();
                                }
                            }
                            (obj as TokenT).Visibility = Visibility.Visible;
                            need = false;
                            break;
                        }
                        else
                        if ((obj as TokenT).token.status != null && (obj as TokenT).token.status != "")
                            (obj as TokenT).Visibility = Visibility.Visible;
                    }
                }
                if (need)
                {
                    TokenT tt = new TokenT();
                    tt.token.battle_tag = to.battle_tag;
                    tt.token.id = to.id;
                    tt.token.price = to.price;
                    tt.token.quantity = to.quantity;
                    tt.token.status = to.status;
                    tt.token.time = to.time;
                    tt.token.type = to.type;
                    tt.token.details = to.details;
                    tt.SetToken();
                    spgameTime.Children.Insert(0, tt);
                }

            }

            // Delivery rows are rewritten only when their status changes. Notifications go out
            // only when Misc.Notify is set, and only for deliveries that are not quick sells
            // (is_qs 0) turning "Canceled" or "Complete".
            foreach (Delivery dl in Misc.deliveries)
            {
                bool need = true;
                foreach (object obj in spDelivery.Children)
                {
                    if (obj is DeliveryT && (obj as DeliveryT).delivery.id == dl.id)
                    {
                        need = false;
                        if ((obj as DeliveryT).delivery.status != dl.status)
                        {
                            (obj as DeliveryT).delivery.id = dl.id;
                            (obj as DeliveryT).delivery.is_qs = dl.is_qs;
                            (obj as DeliveryT).delivery.subid = dl.subid;
                            (obj as DeliveryT).delivery.user = dl.user;
                            (obj as DeliveryT).delivery.status = dl.status;
                            (obj as DeliveryT).delivery.time = dl.time;
                            (obj as DeliveryT).SetDelivery();

                            if(Misc.Notify)
                            {
                                if (dl.status == "Canceled" && dl.is_qs == 0)
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "آفری که اخیرا انجام داده بودید توسط تیم PelleVel قبول نشد";
                                    pop.Show();
                                }
                                else if (dl.status == "Complete" && dl.is_qs == 0)
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "آفری که اخیرا انجام داده بودید توسط تیم PelleVel تایید شد.";
                                    pop.Show();
                                }
                            }

                        }
                    }
                }
                if (need)
                {
                    DeliveryT dt = new DeliveryT();
                    dt.delivery.id = dl.id;
                    dt.delivery.is_qs = dl.is_qs;
                    dt.delivery.subid = dl.subid;
                    dt.delivery.user = dl.user;
                    dt.delivery.status = dl.status;
                    dt.delivery.time = dl.time;
                    dt.SetDelivery();
                    spDelivery.Children.Insert(0, dt);
                }
            }


            // A failed price fetch is ignored, so the price blocks keep their last values and the
            // tick does not block the app.
            try
            {
                await Task.Run(() => Misc.GetPrices());

                if (Misc.user.status == 1)
                {

                    tblEUBasic.Text = Misc._prices.eu_basic.ToString("N0");
                    tblUSBasic.Text = Misc._prices.us_basic.ToString("N0");
                    tblEUEpic.Text = Misc._prices.eu_epic.ToString("N0");
                    tblUSEpic.Text = Misc._prices.us_epic.ToString("N0");

                    tblEUHeroic.Text = Misc._prices.eu_heroic.ToString("N0");
                    tblUSHeroic.Text = Misc._prices.us_heroic.ToString("N0");
                    tblEUGameTime.Text = Misc._prices.eu_time.ToString("N0");
                    tblUSGameTime.Text = Misc._prices.us_time.ToString("N0");
                }
            }
            catch (Exception)
            {
            }


        }
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Retries the full load without awaiting it; EnableApp handles its own outcome.
            EnableApp();
        }

        private void Slow_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer raises Tick on the UI thread, so SlowCheck starts there and its
            // awaits return there before touching controls. Its async void body is not awaited.
            SlowCheck();
        }

        private void Fast_Tick(object sender, EventArgs e)
        {
            // Same as Slow_Tick, for the 5-second QuickCheck.
            QuickCheck();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Opens the token-sale dialog after three checks. The server must be open (is_on not 0),
        /// the user must be verified (status 1 or more), and fewer than two token rows may be in
        /// "New" or "Set" status. For example, one "New" and one "Set" row give reqnum 2, and the
        /// request is refused. After the dialog closes, the user data is refreshed and the token
        /// rows are merged in the same way as in SlowCheck.
        /// </summary>
        private async void btnAddReq_Click(object sender, RoutedEventArgs e)
        {
            if(Misc.user.is_on == 0)
            {
                Error er = new Error();
                er.tblMessage.Text = "هم اکنون خارج از تایم کاری PelleVel می باشد.";
                er.ShowDialog();
                return;
            }
            if (Misc.user.status < 1)
            {
                Error er = new Error();
                er.tblMessage.Text = "برای استفاده از این بخش باید احراز هویت کنید.";
                er.ShowDialog();
                return;
            }
            int reqnum = 0;
            foreach (object element in spgameTime.Children)
            {
                if(element is TokenT)
                {
                    if((element as TokenT).token.status == "New" || (element as TokenT).token.status == "Set")
                    {
                        reqnum++;
                    }
                }
            }

            if(reqnum > 1)
            {
                Error er = new Error();
                er.tblMessage.Text = "در حال حاضر، شما دو درخواست برای فروش کد دارید. لطفا منتظر نتیجه آنها بمانید";
                er.ShowDialog();
                return;
            }
            // The button is hidden for the whole flow, so a second click cannot start another
            // request. Every exit path shown below makes it visible again.
            btnAddReq.Visibility = Visibility.Hidden;
            try
            {
                // Prices are fetched before the dialog opens. If the fetch fails, the dialog is
                // not shown at all.
                await Task.Run(() => Misc.GetPrices());
            }
            catch (Exception)
            {
                // A failed fetch disables the app like the timed refreshes do; its retry restarts
                // the timers.
                DisableApp();
                btnAddReq.Visibility = Visibility.Visible;
                return;
            }
            // Both timers are stopped while the modal dialog is open, so no timed refresh runs
            // during it. They restart only on the successful path at the end.
            QuickTimer.Stop();
            SlowTimer.Stop();
            TokenSell tosell = new TokenSell();
            tosell.ShowDialog();
            try
            {
                // Refreshing the user brings back the token list that the merge below reads. On
                // failure the app is blocked, and the timers stay stopped until EnableApp.
                await Task.Run(() => Misc.user.GetUser());
            }
            catch (Exception)
            {
                DisableApp();
                btnAddReq.Visibility = Visibility.Visible;
                return;
            }


            // Same token merge as in SlowCheck: match rows by id, rewrite them and pop up on a
            // status change, and add unknown tokens at the top.
            foreach (Token to in Misc._tokens)
            {
                bool need = true;
                foreach (object obj in spgameTime.Children)
                {
                    if (obj is TokenT)
                    {
                        if ((obj as TokenT).token.id == to.id)
                        {
                            if ((obj as TokenT).token.status != to.status)
                            {
                                (obj as TokenT).token.id = to.id;
                                (obj as TokenT).token.price = to.price;
                                (obj as TokenT).token.type = to.type;
                                (obj as TokenT).token.status = to.status;
                                (obj as TokenT).token.time = to.time;
                                (obj as TokenT).token.user = to.user;
                                (obj as TokenT).token.details = to.details;
                                (obj as TokenT).SetToken();
                                if (to.status == "Complete")
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "کد(های) شما به فروش رفت";
                                    pop.Show();
                                }
                                else if (to.status == "Reject")
                                {
                                    PopUp pop = new PopUp();
                                    pop.tbltitle.Text = "PelleVel";
                                    pop.tblNotif.Text = "متاسفانه کد(های) شما رد شد";
                                    pop.Show();
                                }
                            }
                            (obj as TokenT).Visibility = Visibility.Visible;
                            need = false;
                            break;
                        }
                        else
                        if ((obj as TokenT).token.status != null && (obj as TokenT).token.status != "")
                            (obj as TokenT).Visibility = Visibility.Visible;
                    }
                }
                if (need)
                {
                    TokenT tt = new TokenT();
                    tt.token.battle_tag = to.battle_tag;
                    tt.token.id = to.id;
                    tt.token.price = to.price;
                    tt.token.quantity = to.quantity;
                    tt.token.status = to.status;
                    tt.token.time = to.time;
                    tt.token.type = to.type;
                    tt.token.details = to.details;
                    tt.SetToken();
                    spgameTime.Children.Insert(0, tt);
                }

            }
            btnAddReq.Visibility = Visibility.Visible;
            // Periodic refresh resumes only after the dialog and the merge have finished.
            QuickTimer.Start();
            SlowTimer.Start();

            return;
        }

        private void BtnWallet_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps the wallet icon while the pointer is over the wallet button.
            img_wallet.Source = new BitmapImage(new Uri("/Assets/15.png", UriKind.Relative));
        }

        private void BtnWallet_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the wallet icon when the pointer leaves the button.
            img_wallet.Source = new BitmapImage(new Uri("/Assets/14.png", UriKind.Relative));
        }
        #endregion
    }
}
