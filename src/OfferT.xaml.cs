/*
 * Shows one order as a card and lets the user offer to fill part of what is still open. SetOrder
 * fills the card's text, progress bar and visibility from the order field, so order must be
 * assigned before it runs. Accept_Click runs a fixed chain of checks on the typed amount: the
 * user's working state, the order status, Misc.stocks, the remaining amount, then the classic or
 * non-classic size rules. If all pass, it opens SubOfferAccept with a copy of the order. The
 * tblMore and tblLess handlers expand and collapse the card by changing MainBorder's row span.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace pellevel
{
    /// <summary>
    /// Plain data for one order. is_classic and special are strings tested against "1" and "0",
    /// status is tested against "Delivered" and "Progress", and amount minus filled is the quantity
    /// still open.
    /// </summary>
    public class Order
    {
        public int id { get; set; }
        public string status { get; set; }
        public string date { get; set; }
        public float ppu { get; set; }
        public object buyer { get; set; }
        public string region { get; set; }
        public string server { get; set; }
        public string faction { get; set; }
        public string method { get; set; }
        public int amount { get; set; }
        public string is_classic { get; set; }
        public int filled { get; set; }
        public object character_name { get; set; }
        public string special { get; set; }
    }
    public partial class OfferT : UserControl
    {
        public bool accepted;
        /// <summary>
        /// Must hold the order before SetOrder is called, since every value the card shows is read
        /// from it.
        /// </summary>
        public Order order = new Order();
        public OfferT()
        {
            InitializeComponent();
        }

        private void tblMore_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Expanding spans the border over eight grid rows and hides the more icon;
            // tblLess_MouseUp restores three rows.
            MainBorder.SetValue(Grid.RowSpanProperty, 8);
            img_more.Visibility = System.Windows.Visibility.Hidden;
        }

        private async void tblLess_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Waits half a second before collapsing back to three rows and showing the more icon
            // again.
            await Task.Delay(500);
            MainBorder.SetValue(Grid.RowSpanProperty, 3);
            img_more.Visibility = System.Windows.Visibility.Visible;
        }

        private void tbxFill_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the placeholder text on focus so typing starts in an empty box.
            if (tbxFill.Text == "مقدار گلد مورد نظر")
            {
                tbxFill.Text = "";
            }
        }

        private void tbxFill_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null test covers the handler running before tbxFill is set. The placeholder is
            // exempt because it has no digits and would be stripped to nothing.
            if (tbxFill != null && tbxFill.Text != "مقدار گلد مورد نظر")
            {
                // Removes every non-digit, so the box only holds an unsigned number; "12a-5"
                // becomes "125".
                tbxFill.Text = System.Text.RegularExpressions.Regex.Replace(tbxFill.Text, "[^0-9]", "");
                tbxFill.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        private void Accept_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each check below shows an error dialog and returns, so only the first failing rule
            // is reported. An is_on of 0 blocks every fill.
            if (Misc.user.is_on == 0)
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "هم اکنون خارج از تایم کاری PelleVel می باشد." } };
                error.ShowDialog();
                return;
            }
            
            if (order.status == "Delivered")
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "پیشنهاد کامل شده است" } };
                error.ShowDialog();
                return;
            }
            if (order.status == "Progress")
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "شخص دیگری در حال پر کردن این پیشنهاد میباشد" } };
                error.ShowDialog();
                return;
            }
            if (tbxFill.Text == "مقدار گلد مورد نظر" || tbxFill.Text == "")
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "لطفا مقداری که میخواهید به آفر اضافه کنید وارد کنید!" } };
                error.ShowDialog();
                return;
            }
            // The box holds digits only, so a number that does not fit an int is more than any
            // order needs.
            int fill;
            if (!int.TryParse(tbxFill.Text, out fill))
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "مقدار وارد شده از مقدار مورد نیاز بیشتر است" } };
                error.ShowDialog();
                return;
            }

            // Rejects the fill when any stock for the order's region, server and classic flag
            // holds less gold than it. If no stock entry matches that realm, this check lets the
            // fill through.
            foreach (Stock s in Misc.stocks)
            {
                if ((s.region == order.region) && ((s.server == order.server) && (s.is_classic == order.is_classic) && (s.gold < Convert.ToInt32(tbxFill.Text))))
                {
                    TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "استاک شما در این ریلم کافی نیست!"} };
                    error.ShowDialog();
                    return;
                }
            }

            // The fill may not exceed what is still open: amount 1,000,000 with 600,000 filled
            // allows at most 400,000.
            if (Convert.ToInt32(tbxFill.Text) > (order.amount - order.filled))
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "مقدار وارد شده از مقدار مورد نیاز بیشتر است" } };
                error.ShowDialog();
                return;
            }
            // Classic orders need at least 500 in steps of 100. A smaller value is replaced by
            // 500, and the user must press Accept again.
            if (order.is_classic == "1" && Convert.ToInt32(tbxFill.Text) < 500)
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "حد اقل مقدار 500 است" } };
                error.ShowDialog();
                tbxFill.Text = "500";
                return;
            }
            // Rounds down, not up: 1,250 becomes 1,200, and the next click checks it again from
            // the top.
            if (order.is_classic == "1" && Convert.ToInt32(tbxFill.Text) % 100 > 0)
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "لطفا عدد رند تری انتخاب نمائید!" } };
                error.ShowDialog();
                tbxFill.Text = Convert.ToString(Convert.ToInt32(tbxFill.Text) - (Convert.ToInt32(tbxFill.Text) % 100));
                return;
            }

            // Non-classic orders need at least 200,000, in steps of 100,000.
            if (order.is_classic == "0" && Convert.ToInt32(tbxFill.Text) < 200000)
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "حد اقل مقدار 200000 است" } };
                error.ShowDialog();
                tbxFill.Text = "200000";
                return;
            }
            // 350,000 is cut to 300,000 and left in the box for another Accept click.
            if (order.is_classic == "0" && Convert.ToInt32(tbxFill.Text) % 100000 > 0)
            {
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "لطفا عدد رند تری انتخاب نمائید!" } };
                error.ShowDialog();
                tbxFill.Text = Convert.ToString(Convert.ToInt32(tbxFill.Text) - (Convert.ToInt32(tbxFill.Text) % 100000));
                return;
            }

            // The dialog gets a field-by-field copy into its own Order, leaving out status, buyer
            // and special. The price in the prompt is fill times ppu; a fill of 1,000 at ppu 2
            // gives 2000.
            TempUI.SubOfferAccept subOfferAccept = new TempUI.SubOfferAccept
            {
                order =
                                    {
                                        character_name = order.character_name,
                                        amount = order.amount,
                                        date = order.date,
                                        server = order.server,
                                        region = order.region,
                                        faction = order.faction,
                                        filled = order.filled,
                                        id = order.id,
                                        ppu = order.ppu,
                                        is_classic = order.is_classic,
                                        method = order.method
                                    },
                amount = fill,
                tblMessage = { Text = " آیا برای منتقل کردن "  + tbxFill.Text + " گلد به ازای " + (Convert.ToInt32(tbxFill.Text) * order.ppu).ToString() + " تومان در سرور" +order.region + " " + order.server + " آماده اید؟"}
            };
            // ShowDialog blocks this handler until SubOfferAccept closes.
            subOfferAccept.ShowDialog();
            return;
        }

        public void SetOrder()
        {
            tblTitle.Text = order.region + " - " + order.server + (order.is_classic == "1" ? " - Classic" :"");
            // Classic orders get a suffix in the title and show ppu as stored, with tblCPP. Others
            // show ppu times 1000, with tblSPP, so a stored 0.35 reads 350.
            if (order.is_classic == "1")
            {
                tblPPU.Text = order.ppu.ToString();
                tblCPP.Visibility = Visibility.Visible;
            }
            else
            {
                tblPPU.Text = (order.ppu * 1000).ToString();
                tblSPP.Visibility = Visibility.Visible;
            }

            DateAdded.Text = Misc.ChangeDate(order.date);
            // Any region other than "EU" falls to the second label.
            tblRegion.Text = order.region == "EU" ? "اروپا" : "امریکا";
            tblServer.Text = order.server + " - " + order.faction;
            // N0 adds group separators and no decimals in the current culture, while tblFilled
            // shows raw filled/amount.
            tblAmount.Text = order.amount.ToString("N0");
            tblRemaining.Text = (order.amount - order.filled).ToString("N0");
            tblFilled.Text = (order.filled.ToString() + "/" + order.amount.ToString());
            // A method outside these four leaves tblMethod with whatever text it already had.
            if (order.method == "Trade")
            {
                tblMethod.Text = "رو در رو";
            }
            else if (order.method == "Mail")
            {
                tblMethod.Text = "نامه";
            }
            else if (order.method == "Auction House")
            {
                tblMethod.Text = "آکشن";
            }
            else if (order.method == "Guild Bank")
            {
                tblMethod.Text = "گیلد";
            }


            // Percent filled, computed in float: 250 of 1,000 gives 25.
            pbFill.Value = ((float)order.filled / order.amount) * 100;

            // special must be exactly "1" to show the marker; any other value hides it.
            if (order.special == "1")
            {
                tblSpecial.Visibility = Visibility.Visible;
                imgSpecial.Visibility = Visibility.Visible;
            }
            else
            {
                tblSpecial.Visibility = Visibility.Hidden;
                imgSpecial.Visibility = Visibility.Hidden;
            }
            // Delivered orders lose the fill box and Accept button. For other statuses their
            // visibility is left unchanged.
            if (order.status == "Delivered")
            {
                tbxFill.Visibility = Visibility.Hidden;
                Accept.Visibility = Visibility.Hidden;
            }
        }
    }
}
