/*
 * Asks the user to confirm a fill, then on OK posts it to the server's CreateSubOffer endpoint off
 * the UI thread. The order and amount fields must be set before the window is shown. A reply of
 * "Already Taken!" shows an error and closes the window. Any other reply is read as the new
 * sub-offer id and passed, with a copy of the order, to a SubOffer window. SubOffer runs modally
 * while this window is hidden.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace pellevel.TempUI
{
    /// <summary>
    /// Interaction logic for SubOfferAccept.xaml
    /// </summary>
    public partial class SubOfferAccept : Window
    {
        public int amount;
        public Order order = new Order();
        private string reply;
        public SubOfferAccept()
        {
            InitializeComponent();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Task.Run keeps the blocking WebClient call off the UI thread. The comparison is
                // exact, so any other reply goes on to the id parse.
                if (await Task.Run(() => CreateSubOffer()) == "Already Taken!")
                {
                    TempUI.Error error = new TempUI.Error() { tblMessage = {  Text = "این آفر توسط شخص دیگری گرفته شده است!"} };
                    error.ShowDialog();
                    this.Close();
                    return;
                }
                // reply was set inside CreateSubOffer before the await returned. A non-numeric
                // reply makes Convert.ToInt32 throw and lands in the catch below.
                SubOffer subOffer = new SubOffer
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
                    amount = amount,
                    subid = Convert.ToInt32(reply),
                };
                // SetSubOffer fills the window before it is shown. Misc.timer is cleared first,
                // and this window stays hidden until SubOffer closes, then closes too.
                subOffer.SetSubOffer();
                Misc.timer = false;
                this.Hide();
                subOffer.ShowDialog();
                this.Close();
            }
            catch(Exception)
            {
                // Any failure, network or parse, gets one generic retry message and leaves this
                // window open for another try.
                TempUI.Error error = new TempUI.Error() { tblMessage = { Text = "خطا! لطفا مجددا تلاش کنید." } };
                error.ShowDialog();
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Posts the token, amount and order id as form fields and returns the reply body decoded
        /// as UTF-8. It also keeps it in reply for the id parse in btnOk_Click.
        /// </summary>
        private string CreateSubOffer()
        {
            string pellevelCreateSubOfferUrl = Misc.host + "/non-wordpress/App/CreateSubOffer.php";
            var createSubOfferclient = new WebClient();
            // The collection filled here is then handed to UploadValues as the POST body.
            createSubOfferclient.QueryString.Add("token", Credentials._token);
            createSubOfferclient.QueryString.Add("amount", amount.ToString());
            createSubOfferclient.QueryString.Add("order_id", order.id.ToString());
            var createSubOffer = createSubOfferclient.UploadValues(pellevelCreateSubOfferUrl, "POST", createSubOfferclient.QueryString);
            var result = Encoding.UTF8.GetString(createSubOffer);
            this.reply = result;
            return result;
        }
    }
}
