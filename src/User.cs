/*
 * Loads and updates the signed-in user's profile over HTTP. GetUser posts the session token from
 * Credentials, splits the '%'-separated reply into nine parts, copies the first user's fields onto
 * this instance and stores deliveries, invoices, withdrawals, news, tokens and a flag in Misc's
 * static fields. SetUser posts the stored username and password with this instance's phone and
 * bank fields and sets done from the reply. Login has to have run first so that Credentials._token
 * is set.
 */
namespace pellevel
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Doubles as the JSON shape for user records, so Json.NET fills these members by name when
    /// GetUser deserializes the first reply part.
    /// </summary>
    public class User
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string nid { get; set; }
        public string ssid { get; set; }
        public string phone { get; set; }
        public string bank_card { get; set; }
        public string bank_shaba { get; set; }
        public string bank_name { get; set; }
        public string rank { get; set; }
        public int status { get; set; }
        public int t_done { get; set; }
        public int t_failed { get; set; }
        public string fullname { get; set; }
        public bool done;
        public string balance;
        public int is_on;
        /// <summary>
        /// Stays true unless the server answers "Version!", which makes GetUser return without
        /// touching any other field.
        /// </summary>
        public bool version = true;
        
        public async Task GetUser()
        {
            var jObject = new JObject();
            string Response = "";
            await Task.Run(() =>
            {
            var client = new WebClient();
            // WebClient appends QueryString to the request address, so these values go onto the
            // URL as well as into the POST body below.
            client.QueryString.Add("token", Credentials._token);
            client.QueryString.Add("version", "2");
            var data = client.UploadValues(Misc.host + "/non-wordpress/App/GetUser.php", "POST", client.QueryString);
            var response = Encoding.UTF8.GetString(data);
            Response = Regex.Replace(response, @"[\t\n\r]", "");
            });
            if (Response == "Version!")
            {
                version = false;
                return;
            }
            // Parts in order: user JSON array, balance, deliveries, is_on, invoices, withdrawals,
            // news text, tokens, qs_on; e.g. "[{...}]%500%[]%1%[]%[]%hi%[]%0" fills every slot.
            // Stripping tabs and newlines also removes them inside JSON string values.
            string[] array = Regex.Replace(Response, @"[\t\n\r]", "").Split(new[] { '%'}, 9);
            var users = JsonConvert.DeserializeObject<User[]>(array[0]);
            balance = array[1];
            id = users[0].id;
            name = users[0].name;
            email = users[0].email;
            nid = users[0].nid;
            ssid = users[0].ssid;
            phone = users[0].phone;
            bank_card = users[0].bank_card;
            bank_shaba = users[0].bank_shaba;
            bank_name = users[0].bank_name;
            rank = users[0].rank;
            status = users[0].status;
            t_done = users[0].t_done;
            t_failed = users[0].t_failed;
            fullname = users[0].fullname;
            Misc.deliveries = JsonConvert.DeserializeObject<Delivery[]>(array[2]);
            is_on = Convert.ToInt32(array[3]);
            Misc._invoices = JsonConvert.DeserializeObject<InvoiceC[]>(array[4]);
            Misc._withdrawals = JsonConvert.DeserializeObject<Withdraw[]>(array[5]);
            Misc._news = array[6];
            Misc._tokens = JsonConvert.DeserializeObject<Token[]>(array[7]);
            Misc.qs_on = Convert.ToInt16(array[8]);
        }

        private async Task<string> SendReq()
        {
            var client = new WebClient();
            client.QueryString.Add("token", Credentials._token);
            var data = client.UploadValues(Misc.host + "/non-wordpress/App/GetUser.php", "POST", client.QueryString);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// MakeReq runs on the thread pool, so the calling thread stays free while it waits.
        /// </summary>
        public async Task SetUser()
        {
            string result = await Task.Run(() => MakeReq());
            // Only "1", with or without one trailing newline, counts as success; done is false for
            // everything else.
            if (result == "1" || result == "1\n")
            {
                done = true;
            }
            else
            {
                done = false;
            }
        }

        /// <summary>
        /// The login fields come from Credentials, not from this instance's name or email, so only
        /// this object's phone and bank fields reach SendUser.php.
        /// </summary>
        private string MakeReq()
        {
            var client = new WebClient();
            // The fields go in the form body alone, so the password stays out of the URL.
            var values = new NameValueCollection();
            values.Add("loginUser", Credentials.username);
            values.Add("loginPass", Credentials.password);
            values.Add("phone", phone);
            values.Add("bank_card", bank_card);
            values.Add("bank_shaba", bank_shaba);
            values.Add("bank_name", bank_name);

            var data = client.UploadValues(Misc.host + "/non-wordpress/App/SendUser.php", "POST", values);
            return Encoding.UTF8.GetString(data);
        }
    }
}
