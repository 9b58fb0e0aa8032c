/*
 * Holds the app's shared state in static fields and fills it from the shop server. Each fetch
 * posts a form to a PHP endpoint under host, sending either the stored login name and password or
 * the session token from Credentials, and decodes the UTF-8 reply, most often as JSON. Some
 * endpoints answer with two JSON arrays joined by '%', which are split once and read into two
 * fields. FetchOrders needs stocks to be filled first, for example by FetchStocksWOrders, and both
 * write _orders, so the later call wins. currentFiles keeps the paths picked for upload, and
 * ChangeDate formats server dates for display.
 */
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.Http;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using pellevel.TempUI;

namespace pellevel
{
    public static class Misc
    {
        /// <summary>
        /// Scheme and host of the shop server, from the "host" setting in App.config. Every request
        /// URL begins with it.
        /// </summary>
        public static string host = System.Configuration.ConfigurationManager.AppSettings["host"];
        /// <summary>
        /// Quick clears this when its window opens and sets it again when the window closes.
        /// </summary>
        public static bool timer = true;
        /// <summary>
        /// When false, Quick shows no PopUp for new support messages.
        /// </summary>
        public static bool Notify = true;
        public static User user = new User();
        public static short qs_on = 0;

        /// <summary>
        /// Replaced as a whole by each GetPrices call.
        /// </summary>
        public static Prices _prices;
        public static Token[] _tokens;
        public static Token new_token;
        public static string _news;

        public static Request[] _requests;
        public static InvoiceC[] _invoices;
        public static Withdraw[] _withdrawals;
        public static Order[] _orders;
        /// <summary>
        /// Set to null by GetQuickSells when the server replies "[]".
        /// </summary>
        public static QuickSell[] _quickSells;
        /// <summary>
        /// Read by FetchOrders; each entry's region, server and faction select one order query.
        /// </summary>
        public static Stock[] stocks;

        public static Delivery[] deliveries;

        /// <summary>
        /// Reset and rebuilt by each FetchOrders call before it is parsed into _orders.
        /// </summary>
        private static string ordersString;

        /// <summary>
        /// Full paths chosen for upload, in the order they were added; AddFile does not check for
        /// repeats.
        /// </summary>
        public static string[] currentFiles;
        /// <summary>
        /// Set together with activeOrder by GetActiveSubOffer, from the two halves of its reply.
        /// </summary>
        public static SubO subOffer;
        public static Order activeOrder;

        /// <summary>
        /// Returns the raw reply text unparsed. UploadValues runs to completion on the calling
        /// thread before the finished task is returned.
        /// </summary>
        private static async Task<string> GetStocks()
        {

            string url = Misc.host + "/non-wordpress/App/GetStocks.php";
            WebClient client = new WebClient();
            // The fields go in the form body alone, so the password stays out of the URL.
            NameValueCollection values = new NameValueCollection();
            values.Add("loginUser", Credentials.username);
            values.Add("loginPass", Credentials.password);
            byte[] result = await Task.FromResult(client.UploadValues(url, "POST", values));
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Posts to the same endpoint as GetStocks but identifies the user by token, and returns
        /// the raw text.
        /// </summary>
        private static async Task<string> GetStocksWOrders()
        {

            string url = Misc.host + "/non-wordpress/App/GetStocks.php";
            WebClient client = new WebClient();
            client.QueryString.Add("token", Credentials._token);
            byte[] result = await Task.FromResult(client.UploadValues(url, "POST", client.QueryString));
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Loads the user's active sub-offer and the order it belongs to, or clears subOffer when
        /// either is absent.
        /// </summary>
        public static async Task GetActiveSubOffer()
        {

            string url = Misc.host + "/non-wordpress/App/GetSubOffers.php";
            WebClient client = new WebClient();
            client.QueryString.Add("token", Credentials._token);
            byte[] result = await Task.FromResult(client.UploadValues(url, "POST", client.QueryString));
            // Count 2 splits only at the first '%', so any later '%' stays inside the second half.
            string[] parts = Encoding.UTF8.GetString(result).Split(new char[] { '%' }, 2);

            // Either half being "[]" clears subOffer, while activeOrder keeps its last value.
            if (parts[0] == "[]" || parts[1] == "[]")
            {
                subOffer = null;
            }
            else if (parts[0].Length > 4 && parts[1].Length > 4)
            {
                subOffer = JsonConvert.DeserializeObject<SubO[]>(parts[0])[0];
                activeOrder = JsonConvert.DeserializeObject<Order[]>(parts[1])[0];
            }
        }

        /// <summary>
        /// The request runs on the thread pool so the caller's thread stays free; the reply is
        /// handled after the await.
        /// </summary>
        public static async Task GetQuickSells()
        {
            string Response = "";
            await Task.Run(() =>
            {
                string url = Misc.host + "/non-wordpress/App/GetQuickSells.php";
                WebClient client = new WebClient();
                client.QueryString.Add("token", Credentials._token);
                byte[] result = client.UploadValues(url, "POST", client.QueryString);
                Response = Encoding.UTF8.GetString(result);
                return;
            });
            // A reply of one to four characters other than "[]" leaves _quickSells as it was.
            if (Response== "[]")
            {
                _quickSells = null;
            }
            else if (Response.Length > 4)
            {
                _quickSells = JsonConvert.DeserializeObject<QuickSell[]>(Response);
            }
        }

        /// <summary>
        /// The reply is the stocks array, then '%', then the orders array; both fields are
        /// replaced.
        /// </summary>
        public static async Task FetchStocksWOrders()
        {
            string reply = "";
            await Task.Run(() =>
            {
                string url = Misc.host + "/non-wordpress/App/GetStocks.php";
                WebClient client = new WebClient();
                client.QueryString.Add("token", Credentials._token);
                byte[] result =  client.UploadValues(url, "POST", client.QueryString);
                reply = Encoding.UTF8.GetString(result);
                return;
            });
            string[] parts = reply.Split(new char[] { '%' }, 2);
            stocks = JsonConvert.DeserializeObject<Stock[]>(parts[0]);
            _orders = JsonConvert.DeserializeObject<Order[]>(parts[1]);
        }

        /// <summary>
        /// Asks for orders with status "New" on one region, realm and faction, and returns the raw
        /// JSON array text.
        /// </summary>
        private static async Task<string> GetOrders(string region, string realm, string faction)
        {

            string url = Misc.host + "/non-wordpress/App/GetOrders.php";
            WebClient client = new WebClient();
            // The fields go in the form body alone, so the password stays out of the URL.
            NameValueCollection values = new NameValueCollection();
            values.Add("loginUser", Credentials.username);
            values.Add("loginPass", Credentials.password);
            values.Add("status", "New");
            values.Add("region", region);
            values.Add("realm", realm);
            values.Add("faction", faction);
            byte[] result = await Task.FromResult(client.UploadValues(url, "POST", values));
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Merges the order arrays of every stock into one JSON array.
        /// </summary>
        public static async Task FetchOrders()
        {
            int count = 0;
            ordersString = "";
            foreach (var item in stocks)
            {
                // Each stock's query finishes before the next starts, so orders come out in the
                // order of stocks.
                var data = await Task.FromResult(GetOrders(item.region, item.server, item.faction));
                string res = data.Result;
                // An empty reply array adds nothing.
                if (res == "[]")
                {
                    continue;
                }
                // Each non-empty reply loses its closing ']' and gains a ','. Every reply after
                // the first non-empty one also loses its opening '['. For example, [{a}] and [{b}]
                // become "[{a}," and "{b},", which are joined into "[{a},{b},".
                res = res.Remove(res.Length - 1);
                res += ",";
                if (count>0)
                {
                    res = res.Remove(0,1);
                }
                // count grows only for replies that were added, so the first non-empty reply keeps
                // its '[' even if empty replies came before it.
                count++;
                ordersString += res;
            }
            // The last comma makes way for the closing bracket; with no orders the array is empty.
            ordersString = ordersString == "" ? "[" : ordersString.Remove(ordersString.Length - 1);
            ordersString += "]";
            _orders = JsonConvert.DeserializeObject<Order[]>(ordersString);
        }

        /// <summary>
        /// Drops every entry equal to toRemove, so repeated copies of one path go together.
        /// </summary>
        public static void RemoveFromFiles(string toRemove)
        {
            currentFiles = currentFiles.Where(val => val != toRemove).ToArray();
        }

        /// <summary>
        /// Appends filename by building a new array; the first call after currentFiles was null
        /// starts a one-element array.
        /// </summary>
        public static void AddFile(string filename)
        {

            if (currentFiles == null)
            {
                currentFiles = new string[1];
                currentFiles[0] = filename;
            }
            else
            {
                currentFiles = currentFiles.Concat(new[] { filename }).ToArray();
            }
        }

        /// <summary>
        /// Blocks the caller until the server answers, then deserializes the reply into _prices.
        /// </summary>
        public static void GetPrices()
        {

            string url = Misc.host + "/non-wordpress/App/GetPrices.php";
            WebClient client = new WebClient();
            client.QueryString.Add("token", Credentials._token);
            byte[] result = client.UploadValues(url, "POST", client.QueryString);
            _prices = JsonConvert.DeserializeObject<Prices>(Encoding.UTF8.GetString(result));
        }

        /// <summary>
        /// Parses inDate with the current culture and converts it to Iran Standard Time. A time
        /// with no offset is taken as local to this machine. It is then formatted in the Persian
        /// calendar as year/month/day hour:minute with no zero padding, so 9:05 shows as "9:5".
        /// </summary>
        public static string ChangeDate(string inDate)
        {
            DateTime pdate = DateTime.Parse(inDate);
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById("Iran Standard Time");
            DateTime timeUTC = TimeZoneInfo.ConvertTime(pdate, zone);
            PersianCalendar c = new PersianCalendar();
            return String.Format("{0}/{1}/{2} {3}:{4}", c.GetYear(timeUTC), c.GetMonth(timeUTC), c.GetDayOfMonth(timeUTC), c.GetHour(timeUTC), c.GetMinute(timeUTC));
        }
    }
}
