/*
 * Shows one Delivery in a WPF user control. A caller assigns the public delivery field and then
 * calls SetDelivery, which fills the named text blocks with the date in Iran time on the Persian
 * calendar, a coloured status label and a sale-type label.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for DeliveryT.xaml
    /// </summary>
    public partial class DeliveryT : UserControl
    {
        /// <summary>
        /// Starts as an empty Delivery, so calling SetDelivery before assigning one shows the epoch
        /// date and the pending label.
        /// </summary>
        public Delivery delivery = new Delivery();
        public DeliveryT()
        {
            this.InitializeComponent();
        }

        public void SetDelivery()
        {
            tblDate.Text = UnixTimeStampToPTime(delivery.time);
            // Only the exact strings "Complete" and "Canceled" get their own label and colour. Any
            // other status, null included, shows the gold pending label.
            if (delivery.status == "Complete")
            {
                tblStatus.Text = "تایید شده";
                tblStatus.Foreground = Brushes.LawnGreen;
            }
            else if (delivery.status == "Canceled")
            {
                tblStatus.Text = "رد شده";
                tblStatus.Foreground = Brushes.Red;
            }
            else
            {
                tblStatus.Text = "هنوز تایید نشده";
                tblStatus.Foreground = Brushes.Gold;
            }
            // A value of 1 and a value of 0 each have their own label, and every other value falls
            // through to the third.
            if (delivery.is_qs == 1)
            {
                tblType.Text = "فروش سریع";
            }
            else if (delivery.is_qs == 0)
            {
                tblType.Text = "فروش گلد";
            }
            else
            {
                tblType.Text = "فروش کد";
            }
        }
        /// <summary>
        /// Adds the seconds to the UTC epoch, converts the result to Iran Standard Time and reads
        /// each part from PersianCalendar. Minutes are not zero-padded, so 9:05 shows as "9:5".
        /// FindSystemTimeZoneById throws if the system lacks that zone id.
        /// </summary>
        public string UnixTimeStampToPTime(double unixTimeStamp)
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(unixTimeStamp);
            TimeZoneInfo iran = TimeZoneInfo.FindSystemTimeZoneById("Iran Standard Time");
            DateTime date = TimeZoneInfo.ConvertTime(dt, iran);
            PersianCalendar pc = new PersianCalendar();
            return string.Format("{0}/{1}/{2} {3}:{4}", pc.GetYear(date), pc.GetMonth(date), pc.GetDayOfMonth(date), pc.GetHour(date), pc.GetMinute(date));
        }
    }
}
