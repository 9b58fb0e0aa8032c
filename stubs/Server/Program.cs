// Stand-in for the shop's server, which cannot be had here: a small HttpListener program that
// serves what the client calls under /non-wordpress/App/, by the rules of shared/server-endpoints.md.
// Its whole state is one JSON file, read for each request and written back after a change, so a
// person can play the support team by editing it while the server runs. The JSON uses the client's
// own data classes. Uploads are saved beside the state file; a mailed code is printed here.
// Usage: Server.exe [port, default 5080] [state file, default state.json]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using MimeKit;
using Newtonsoft.Json;

namespace pellevel.Server
{
    public class Account
    {
        public string password;
        public string token;
        public List<string> devices = new List<string>();
        public string code;
        public int code_time;
        public User profile;
    }

    public class ChatRow : Chat { public int is_offer { get; set; } }
    public class WithdrawRow : Withdraw { public string user { get; set; } }
    public class UploadRow { public int subid; public int is_qs; public string user; public string path; }

    public class State
    {
        public int min_version = 2;
        public int is_on = 1;
        public int qs_on = 1;
        public string news = "";
        public int next_id = 1;
        public Prices prices = new Prices();
        public List<Account> accounts = new List<Account>();
        public List<Stock> stocks = new List<Stock>();
        public List<Order> orders = new List<Order>();
        public List<SubO> sub_offers = new List<SubO>();
        public List<QuickSell> quick_sells = new List<QuickSell>();
        public List<ChatRow> chats = new List<ChatRow>();
        public List<UploadRow> files = new List<UploadRow>();
        public List<Token> tokens = new List<Token>();
        public List<Delivery> deliveries = new List<Delivery>();
        public List<InvoiceC> invoices = new List<InvoiceC>();
        public List<WithdrawRow> withdrawals = new List<WithdrawRow>();

        public int NextId() { return next_id++; }
    }

    public class ShopServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string statePath;
        private readonly object gate = new object();

        public ShopServer(int port, string statePath)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
            this.statePath = Path.GetFullPath(statePath);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            ShopServer server = new ShopServer(port, args.Length > 1 ? args[1] : "state.json");
            server.Start();
            Console.WriteLine("Shop server stand-in on http://localhost:" + port + "/, state in " + server.statePath);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            if (!File.Exists(statePath)) Save(Seed());
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Serve(listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public State Load()
        {
            lock (gate) return JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath));
        }

        public void Save(State s)
        {
            lock (gate) File.WriteAllText(statePath, JsonConvert.SerializeObject(s, Formatting.Indented));
        }

        private void Serve(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = req.Url.AbsolutePath;
            string name = path.Substring(path.IndexOf("/App/") + 5).Replace(".php", "");
            NameValueCollection query = HttpUtility.ParseQueryString(req.Url.Query);
            NameValueCollection body = new NameValueCollection();
            if ((req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                body = HttpUtility.ParseQueryString(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd());
            string reply;
            try
            {
                lock (gate)
                {
                    string before = File.ReadAllText(statePath);
                    State s = JsonConvert.DeserializeObject<State>(before);
                    reply = Handle(name, k => body[k] ?? query[k], s, req);
                    string after = JsonConvert.SerializeObject(s, Formatting.Indented);
                    if (after != before) File.WriteAllText(statePath, after);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(name + ": " + ex.Message);
                ctx.Response.StatusCode = 500;
                reply = "";
            }
            byte[] bytes = new UTF8Encoding(false).GetBytes(reply);
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private string Handle(string name, Func<string, string> f, State s, HttpListenerRequest req)
        {
            Account a = s.accounts.FirstOrDefault(x => x.token != null && x.token == f("token"));
            Account byLogin = s.accounts.FirstOrDefault(x => (x.profile.name == f("loginUser") || x.profile.email == f("loginUser")) && x.password == f("loginPass"));
            switch (name)
            {
                case "credentials/Register2":
                    if (s.accounts.Any(x => x.profile.name == f("loginUser"))) return "existing_user_login";
                    if (s.accounts.Any(x => x.profile.email == f("loginEmail"))) return "existing_user_email";
                    s.accounts.Add(new Account
                    {
                        password = f("loginPass"),
                        devices = { f("ssid") },
                        profile = new User { id = s.NextId().ToString(), name = f("loginUser"), email = f("loginEmail"), balance = "0", rank = "1" }
                    });
                    return "Success";
                case "credentials/Login":
                    if (Int(f("version")) < s.min_version) return "Version!";
                    if (byLogin == null) return "Login Failed";
                    if (!byLogin.devices.Contains(f("ssid")))
                    {
                        if (f("mail") == "1")
                        {
                            byLogin.code = new Random().Next(10000, 100000).ToString();
                            byLogin.code_time = Now();
                            Console.WriteLine("Mail to " + byLogin.profile.email + ": your code is " + byLogin.code);
                        }
                        return "ssid";
                    }
                    return byLogin.token ?? (byLogin.token = Guid.NewGuid().ToString("N"));
                case "credentials/VerifyEmail":
                    if (byLogin == null) return "First Login Failed";
                    if (byLogin.code == null || byLogin.code != f("code")) return "wrong!";
                    if (Now() - byLogin.code_time > 600) return "timeout!";
                    byLogin.devices.Add(f("ssid"));
                    byLogin.code = null;
                    return byLogin.token ?? (byLogin.token = Guid.NewGuid().ToString("N"));
                case "SendUser":
                    if (byLogin == null) return "0";
                    byLogin.profile.phone = f("phone");
                    byLogin.profile.bank_card = f("bank_card");
                    byLogin.profile.bank_shaba = f("bank_shaba");
                    byLogin.profile.bank_name = f("bank_name");
                    return "1";
                case "SendMessage":
                    a = a ?? byLogin;
                    if (a == null || string.IsNullOrEmpty(f("message"))) return "0";
                    ChatRow chat = new ChatRow { id = s.NextId(), offer_id = Int(f("subid")), is_offer = Int(f("isOffer")), sender = a.profile.name, receiver = "PelleVel", message = f("message"), status = "New", time = Now() };
                    s.chats.Add(chat);
                    return chat.id.ToString();
            }
            if (a == null) return "";
            string me = a.profile.name;
            int id = Int(f("id"));
            switch (name)
            {
                case "GetUser":
                    if (Int(f("version")) < s.min_version) return "Version!";
                    return string.Join("%", Json(new[] { a.profile }), a.profile.balance, Json(s.deliveries.Where(x => x.user == me)), s.is_on,
                        Json(s.invoices.Where(x => x.user == me)), Json(s.withdrawals.Where(x => x.user == me)), s.news, Json(s.tokens.Where(x => x.user == me)), s.qs_on);
                case "GetPrices":
                    return Json(s.prices);
                case "Withdraw":
                    int amount = Int(f("amount"));
                    int balance = Int(a.profile.balance);
                    if (amount <= 0 || amount > balance) return "0";
                    a.profile.balance = (balance - amount).ToString();
                    s.withdrawals.Add(new WithdrawRow { id = s.NextId(), date = Date(), amount = amount, bank = a.profile.bank_name, status = "OnHold", user = me });
                    return "1";
                case "GetStocks":
                    List<Stock> stocks = s.stocks.Where(x => x.user == me).ToList();
                    return Json(stocks) + "%" + Json(s.orders.Where(o => o.status != "Delivered" &&
                        stocks.Any(x => x.region == o.region && x.server == o.server && x.faction == o.faction && x.is_classic == o.is_classic)));
                case "UploadStock":
                    Stock stock = new Stock { id = s.NextId(), user = me, region = f("region"), is_classic = f("classic"), server = f("server"), faction = f("faction"), gold = Int(f("gold")), time = Now(), status = "Active" };
                    s.stocks.Add(stock);
                    return stock.id.ToString();
                case "UpdateStock":
                    if (f("gold") != null)
                    {
                        Stock st = s.stocks.FirstOrDefault(x => x.id == id && x.user == me);
                        if (st == null) return "0";
                        st.region = f("region"); st.is_classic = f("classic"); st.server = f("server"); st.faction = f("faction"); st.gold = Int(f("gold"));
                        return "1";
                    }
                    QuickSell uq = s.quick_sells.FirstOrDefault(x => x.id == id && x.user == me);
                    if (uq == null) return "0";
                    uq.region = f("region"); uq.is_classic = f("classic"); uq.server = f("server"); uq.faction = f("faction"); uq.amount = Int(f("amount"));
                    uq.status = "New";
                    return "1";
                case "RemoveStock":
                    return s.stocks.RemoveAll(x => x.id == id && x.user == me) > 0 ? "1" : "0";
                case "CreateSubOffer":
                    Order order = s.orders.FirstOrDefault(x => x.id == Int(f("order_id")));
                    int gold = Int(f("amount"));
                    if (order == null || order.status == "Progress" || gold > order.amount - order.filled) return "Already Taken!";
                    SubO sub = new SubO
                    {
                        id = s.NextId(), offer_id = order.id, user = me, amount = gold, price = gold * order.ppu, status = "Active", time = Now(), ppu = order.ppu,
                        region = order.region, server = order.server, faction = order.faction, is_classic = order.is_classic, method = order.method, character_name = order.character_name?.ToString()
                    };
                    s.sub_offers.Add(sub);
                    order.status = "Progress";
                    return sub.id.ToString();
                case "GetSubOffers":
                    List<SubO> subs = s.sub_offers.Where(x => x.user == me && x.status == "Active").ToList();
                    return Json(subs) + "%" + Json(s.orders.Where(o => subs.Any(x => x.offer_id == o.id)));
                case "GetChat":
                    SubO chatSub = s.sub_offers.FirstOrDefault(x => x.id == Int(f("order_id")) && x.user == me);
                    if (chatSub?.status == "Complete") return "1";
                    if (chatSub?.status == "Failed") return "-1";
                    return Json(s.chats.Where(x => x.is_offer == 1 && x.offer_id == chatSub?.id));
                case "UploadFile":
                case "UploadFileQ":
                    bool isQs = name == "UploadFileQ";
                    int subid = Int(f("subid"));
                    if (isQs ? !s.quick_sells.Any(x => x.id == subid && x.user == me) : !s.sub_offers.Any(x => x.id == subid && x.user == me)) return "0";
                    MimePart part = (MimeEntity.Load(ContentType.Parse(req.ContentType), req.InputStream) as Multipart)?.OfType<MimePart>().FirstOrDefault();
                    if (part == null) return "0";
                    string dir = Path.Combine(Path.GetDirectoryName(statePath), "uploads");
                    Directory.CreateDirectory(dir);
                    string file = Path.Combine(dir, s.NextId() + "_" + Path.GetFileName(part.FileName));
                    using (FileStream fs = File.Create(file)) part.Content.DecodeTo(fs);
                    s.files.Add(new UploadRow { subid = subid, is_qs = isQs ? 1 : 0, user = me, path = file });
                    return "success";
                case "ChangeSubOfferStatus":
                    SubO active = s.sub_offers.FirstOrDefault(x => x.id == Int(f("subid")) && x.user == me && x.status == "Active");
                    if (active == null) return "Invalid Request";
                    int filled = Int(f("amount"));
                    Stock from = s.stocks.FirstOrDefault(x => x.user == me && x.region == f("region") && x.server == f("realm") && x.faction == f("faction"));
                    if (from != null) from.gold -= filled;
                    active.status = "Check";
                    Order filling = s.orders.FirstOrDefault(x => x.id == active.offer_id);
                    if (filling != null)
                    {
                        filling.filled += filled;
                        filling.status = filling.filled >= filling.amount ? "Delivered" : "New";
                    }
                    s.deliveries.Add(new Delivery { id = s.NextId(), is_qs = 0, subid = active.id, user = me, time = Now(), status = "New" });
                    return "11" + (from != null ? "1" : "0");
                case "Cancel_SubOffer":
                    SubO canceled = s.sub_offers.FirstOrDefault(x => x.offer_id == Int(f("order_id")) && x.user == me && x.status == "Active");
                    if (canceled != null)
                    {
                        canceled.status = "Canceled";
                        Order reopened = s.orders.FirstOrDefault(x => x.id == canceled.offer_id);
                        if (reopened != null) reopened.status = "New";
                    }
                    return "1";
                case "GetQuickSells":
                    return Json(s.quick_sells.Where(x => x.user == me));
                case "CreateQuickSell":
                    QuickSell qs = new QuickSell { id = s.NextId(), date = Date(), user = me, region = f("region"), is_classic = f("classic"), server = f("server"), faction = f("faction"), status = "New", amount = Int(f("amount")), price = "0" };
                    s.quick_sells.Add(qs);
                    return qs.id.ToString();
                case "RemoveQuickSell":
                    return s.quick_sells.RemoveAll(x => x.id == id && x.user == me) > 0 ? "1" : "0";
                case "ChangeQuickSellStatus":
                    QuickSell changed = s.quick_sells.FirstOrDefault(x => x.id == id && x.user == me);
                    string to = f("status");
                    if (changed == null || !(to == "Active" ? changed.status == "Ready" : (to == "Check" || to == "Canceled") && changed.status == "Active")) return "0";
                    changed.status = to;
                    if (to == "Check") s.deliveries.Add(new Delivery { id = s.NextId(), is_qs = 1, subid = changed.id, user = me, time = Now(), status = "New" });
                    return "1";
                case "GetChatQ2":
                    QuickSell polled = s.quick_sells.FirstOrDefault(x => x.id == Int(f("order_id")) && x.user == me);
                    if (polled == null) return "";
                    if (polled.status == "Complete") return "1";
                    if (polled.status == "Rejected") return "-1";
                    return Json(s.chats.Where(x => x.is_offer == 0 && x.offer_id == polled.id)) + "%" + Json(new[] { polled });
                case "CreateTokenSell":
                    int quantity = Int(f("quantity"));
                    if (quantity <= 0) return "0";
                    Token token = new Token
                    {
                        id = s.NextId(), user = me, type = f("type"), battle_tag = f("battle"), quantity = quantity, price = Int(f("price")), time = Now(), status = "New",
                        details = f("method") == "0" ? f("battle") : string.Join(", ", Enumerable.Range(0, quantity).Select(i => f("codes[" + i + "]")))
                    };
                    s.tokens.Add(token);
                    return token.id.ToString();
            }
            return "";
        }

        private static State Seed()
        {
            State s = new State
            {
                news = "Welcome! Support is online from 10 to 22.",
                prices = new Prices { eu_time = 1200000, us_time = 1100000, eu_basic = 1500000, us_basic = 1400000, eu_heroic = 2500000, us_heroic = 2400000, eu_epic = 3500000, us_epic = 3400000, email = "codes@localhost" }
            };
            string[][] orders =
            {
                new[] { "EU", "0", "Silvermoon", "Horde", "2000000", "0.05" },
                new[] { "EU", "0", "Kazzak", "Alliance", "1000000", "0.06" },
                new[] { "EU", "1", "Firemaw", "Alliance", "5000", "40" },
                new[] { "US", "0", "Area 52", "Horde", "3000000", "0.04" },
                new[] { "US", "1", "Faerlina", "Horde", "3000", "45" },
            };
            foreach (string[] o in orders)
            {
                int id = s.NextId();
                s.orders.Add(new Order
                {
                    id = id, status = "New", date = Date(), region = o[0], is_classic = o[1], server = o[2], faction = o[3],
                    amount = int.Parse(o[4]), ppu = float.Parse(o[5], System.Globalization.CultureInfo.InvariantCulture), method = "Mail", character_name = "Buyer" + id, special = "0"
                });
            }
            return s;
        }

        private static string Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        private static int Int(string value)
        {
            int.TryParse(value, out int n);
            return n;
        }

        private static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Date()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
