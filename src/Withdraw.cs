/*
 * Holds one withdrawal record and a control that displays it. Withdraw is the shape Json.NET fills
 * from the withdrawals part of GetUser's reply, and WithdrawT.SetWithdraw copies the assigned
 * withdraw into its text blocks, formatting the amount with group separators and choosing an arrow
 * image and label by status.
 */
namespace pellevel
{
    using System;
    using System.Net.Mail;
    using System.Windows;
    using System.Windows.Controls;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Windows.Threading;
    using MahApps.Metro.IconPacks;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;

    public class Withdraw
    {
        public int id { get; set; }
        public string date { get; set; }
        public int amount { get; set; }
        public string bank { get; set; }
        public string status { get; set; }
    }
    public partial class WithdrawT : UserControl
    {
        public Withdraw withdraw = new Withdraw();
        public WithdrawT()
        {
            this.InitializeComponent();
        }

        public void SetWithdraw()
        {
            tblAmount.Text = withdraw.amount.ToString("N0");
            tblDate.Text = Misc.ChangeDate(withdraw.date);
            tblID.Text = withdraw.id.ToString();
            // Only "OnHold" and "Paid" set an image and label; any other status leaves the image,
            // status text and tooltip untouched.
            if (withdraw.status == "OnHold")
            {
                this.img.Source = new BitmapImage(new Uri("Assets/OrangeArrow.png", UriKind.Relative));
                tblStatus.Text = "در حال بررسی";
            }else if (withdraw.status == "Paid")
            {
                this.img.Source = new BitmapImage(new Uri("Assets/GreenArrow.png", UriKind.Relative));
                tblStatus.Text = "پردخت شده";
                tblStatus.Foreground = Brushes.Green;
                tblToolTip.Text = "واریز انجام شده. ";
            }
        }
    }
}
