/*
 * Shows one InvoiceC record in a WPF user control. A caller assigns the public invoice field and
 * then calls SetInvoice, which writes the amount with digit grouping. For the two recognised
 * statuses it also sets an arrow image and a status text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for Invoice.xaml
    /// </summary>
    public partial class Invoice : UserControl
    {
        public InvoiceC invoice = new InvoiceC();
        public Invoice()
        {
            this.InitializeComponent();
        }

        public void SetInvoice()
        {
            // "N0" gives no decimals and uses the current culture's group separator, so 1500000
            // shows as "1,500,000" under a culture that uses commas.
            tblAmount.Text = invoice.amount.ToString("N0");
            // Any other status leaves the image and texts as the XAML defined them. Only
            // "Confirmed" also changes the text colour and the tooltip.
            if (invoice.status == "OnHold")
            {
                BitmapImage bmp = new BitmapImage(new Uri("Assets/OrangeArrow.png", UriKind.Relative));
                img.Source = bmp;
                tblStatus.Text = "در حال بررسی";
            }

            else if (invoice.status == "Confirmed")
            {
                BitmapImage bmp = new BitmapImage(new Uri("Assets/GreenArrow.png", UriKind.Relative));
                img.Source = bmp;
                tblStatus.Text = "منتقل شد";
                tblStatus.Foreground = Brushes.Green;
                tblToolTip.Text = "منتقل شد";
            }
        }
    }

    /// <summary>
    /// Plain invoice record. Of its fields, the control above reads only amount and status.
    /// </summary>
    public class InvoiceC
    {
        public int id { get; set; }
        public string date { get; set; }
        public string user { get; set; }
        public string type { get; set; }
        public int amount { get; set; }
        public string details { get; set; }
        public string status { get; set; }
    }
}
