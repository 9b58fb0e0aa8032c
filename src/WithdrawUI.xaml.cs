/*
 * Lets the signed-in seller ask for a withdrawal. Accept parses the amount and posts it with
 * Credentials._token to the server off the UI thread, then reads the plain-text reply. Both
 * buttons are hidden during the request and shown again after a refusal or a failed call, so the
 * seller can try again. On success the window hides, shows the Error dialog as a success message,
 * and closes once that dialog is dismissed.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using pellevel.TempUI;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for WithdrawUI.xaml: asks for an amount and posts it to Withdraw.php. The
    /// server answers "1" when the withdrawal is recorded and "0" when it refuses the amount.
    /// </summary>
    public partial class WithdrawUI : Window
    {
        public WithdrawUI()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Text that is not a whole number stops here and sends nothing; zero or negative
            // amounts still go out, and the server judges them.
            if (!Int32.TryParse(tbxAmount.Text, out int amount))
            {
                new Error() { tblMessage = { Text = "ورودی های خود را چک کنید" } }.ShowDialog();
                return;
            }
            string response = "";
            try
            {
                // Both buttons stay hidden while the request runs, and every failure shows them again.
                btnAccept.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
                // The blocking WebClient call runs on a pool thread. The lambda writes response,
                // and it is read only after the await, back on the UI thread.
                await Task.Run(() =>
                {
                    string url = Misc.host + "/non-wordpress/App/Withdraw.php";
                    WebClient client = new WebClient();
                    client.QueryString.Add("token", Credentials._token);
                    client.QueryString.Add("amount", amount.ToString());
                    byte[] result = client.UploadValues(url, "POST", client.QueryString);
                    response = Encoding.UTF8.GetString(result);
                });
                // Any reply other than exactly "1", an empty one included, counts as a refusal.
                if (response != "1")
                {
                    new Error() { tblMessage = { Text = "مبلغ وارد شده از موجودی شما بیشتر است یا معتبر نیست" } }.ShowDialog();
                    btnAccept.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    return;
                }
                Error success = new Error();
                success.img.Source = new BitmapImage(new Uri("/Assets/Success.png", UriKind.Relative));
                success.tblMessage.Text = "درخواست برداشت شما ثبت شد و پس از بررسی واریز خواهد شد.";
                // Hiding first leaves only the success dialog on screen; Close runs once
                // ShowDialog returns.
                Hide();
                success.ShowDialog();
                Close();
            }
            catch (Exception)
            {
                new Error() { tblMessage = { Text = "خطا در برقراری ارتباط با سرور" } }.ShowDialog();
                btnAccept.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
            }
        }
    }
}
