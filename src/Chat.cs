/*
 * Sends a chat message to the server's SendMessage endpoint as a form POST that carries the stored
 * login, and the properties hold one message record.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace pellevel
{
    public class Chat
    {
        public int id { get; set; }
        public int offer_id { get; set; }
        public string receiver { get; set; }
        public string sender { get; set; }
        public string message { get; set; }
        public string status { get; set; }
        public int time { get; set; }


        public async static Task SendChat(string message, int subid, bool isOffer)
        {
            string url = Misc.host + "/non-wordpress/App/SendMessage.php";

            WebClient webClient = new WebClient();

            // The fields go in the form body alone, so the password stays out of the URL.
            NameValueCollection values = new NameValueCollection();
            values.Add("loginUser", Credentials.username);
            values.Add("loginPass", Credentials.password);

            values.Add("message", message);
            // The flag goes to the server as "1" or "0", and subid goes as its decimal text.
            values.Add("isOffer", isOffer ? "1" : "0");
            values.Add("subid", subid.ToString());

            // UploadValues blocks until the response arrives and returns its bytes, which are
            // thrown away, so the await completes at once.
            await Task.FromResult(webClient.UploadValues(url, "POST", values));

        }
    }
}
