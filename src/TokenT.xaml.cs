/*
 * Fills a card control with one token record: SetToken copies the public token field into text
 * blocks, turning type and status codes into display labels and colours, and UnixTimeStampToPTime
 * turns the stored time into a Persian-calendar date in Iran time. SetToken reads whatever token
 * holds, so that field has to be set first.
 */
namespace pellevel
{
    using MahApps.Metro.IconPacks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Globalization;
    using System.Net.Mail;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    public partial class TokenT: UserControl
    {
        public Token token = new Token();
        public TokenT()
        {
            this.InitializeComponent();
        }

        public void SetToken()
        {
            tblID.Text = token.id.ToString();
            // N0 adds group separators and drops decimals in the current culture, e.g. 1500000
            // shows as 1,500,000 under en-US.
            tblPrice.Text = token.price.ToString("N0");
            tblQuantity.Text = token.quantity.ToString();
            // An unknown type code leaves tblType with its previous text.
            if (token.type == "eu_gtime")
            {
                tblType.Text = "Game Time - EU";
            }else if (token.type == "us_gtime")
            {
                tblType.Text = "Game Time - US";
            }
            else if (token.type == "eu_basic")
            {
                tblType.Text = "Shadowlands Base - EU";
            }
            else if (token.type == "us_basic")
            {
                tblType.Text = "Shadowlands Base - US";
            }
            else if (token.type == "eu_heroic")
            {
                tblType.Text = "Shadowlands Heroic - EU";
            }
            else if (token.type == "us_heroic")
            {
                tblType.Text = "Shadowlands Heroic - US";
            }
            else if (token.type == "eu_epic")
            {
                tblType.Text = "Shadowlands Epic - EU";
            }
            else if (token.type == "us_epic")
            {
                tblType.Text = "Shadowlands Epic - US";
            }

            // "New" and "Set" share the pending label in the default colour; only "Reject" fills
            // tblDetails from token.details, and any other status leaves the status text
            // unchanged.
            if (token.status == "New" || token.status == "Set")
            {
                tblStatus.Text = "در حال بررسی";
            }
            else if (token.status == "Reject")
            {
                tblStatus.Text = "فروخته نشد";
                tblStatus.Foreground = Brushes.Red;
                tblDetails.Text = token.details;
            }
            else if (token.status == "Complete")
            {
                tblStatus.Text = "فروخته شد";
                tblStatus.Foreground = Brushes.Green;
            }
            DateAdded.Text = UnixTimeStampToPTime(token.time);
        }

        /// <summary>
        /// Treats the value as seconds since 1970-01-01 UTC, converts it to the "Iran Standard
        /// Time" zone and prints year/month/day hour:minute from the Persian calendar without zero
        /// padding, so 09:05 prints as 9:5. FindSystemTimeZoneById throws if that zone ID is not on
        /// the system.
        /// </summary>
        public string UnixTimeStampToPTime(double unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp);
            TimeZoneInfo iran = TimeZoneInfo.FindSystemTimeZoneById("Iran Standard Time");
            DateTime persianDate = TimeZoneInfo.ConvertTime(dateTime, iran);
            PersianCalendar pc = new PersianCalendar();
            return string.Format("{0}/{1}/{2} {3}:{4}"
            , pc.GetYear(persianDate), pc.GetMonth(persianDate), pc.GetDayOfMonth(persianDate)
            , pc.GetHour(persianDate), pc.GetMinute(persianDate));
        }
    }
}
