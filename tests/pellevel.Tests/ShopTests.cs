/*
 * Each test gets its own ShopServer and state file, with Misc.host pointed at it. It drives the
 * client's static classes (Credentials, Misc, User, Chat) against that server and checks both what
 * the client fills in and what the server saved. Tests act as the support team through Edit, which
 * rewrites the state file between client calls; the server rereads the file on every request, so
 * the change is seen at once. UrlOf briefly points Misc.host at a bare listener to check that
 * secrets stay out of request addresses. Dispose stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using pellevel.Server;
using Xunit;

namespace pellevel.Tests
{
    /// <summary>
    /// The client's own classes against the server stand-in, started for each test on a free
    /// localhost port with a fresh state file. Edits of the state play the support team.
    /// </summary>
    public class ShopTests : IDisposable
    {
        private readonly ShopServer server;
        /// <summary>
        /// The Guid makes the folder unique, and xUnit builds a new instance for each test, so no
        /// test sees another's state or uploads.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pellevel-" + Guid.NewGuid().ToString("N"));

        public ShopTests()
        {
            // Binding to port 0 lets the system pick an unused port; it is read back and released
            // so the server can take it.
            int port = FreePort();
            Directory.CreateDirectory(dir);
            server = new ShopServer(port, Path.Combine(dir, "state.json"));
            // Start writes the seeded state first, because the file does not exist yet: five
            // orders with ids 1 to 5, so the next id is 6.
            server.Start();
            // Misc.host is static, so every client call in the test reaches this server; the
            // assembly turns off parallel runs for this reason.
            Misc.host = "http://localhost:" + port;
            // The server only makes and prints a code when the request carries mail=1; the login
            // test turns this on where it wants a code.
            Credentials.mail = false;
            // A fresh User keeps fields filled by an earlier test from leaking into GetUser's
            // assertions.
            Misc.user = new User();
        }

        private static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Loading and saving through the server takes its lock, so an edit cannot interleave with
        /// a request being served.
        /// </summary>
        private void Edit(Action<State> change)
        {
            State s = server.Load();
            change(s);
            server.Save(s);
        }

        /// <summary>
        /// The address of the one request that call sends, caught by a listener of its own that
        /// answers it with an empty reply.
        /// </summary>
        private static string UrlOf(Action call)
        {
            // A second free port; the listener answers the single request with an empty reply, and
            // the call's own result is ignored.
            string host = "http://localhost:" + FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            Task<string> seen = Task.Run(() =>
            {
                // GetContext blocks until a request arrives, so call must send at least one
                // request, or seen.Result below waits forever.
                HttpListenerContext ctx = listener.GetContext();
                ctx.Response.Close();
                // RawUrl holds the path and query string, so a password sent in the query would
                // show up here, but one in the form body would not.
                return ctx.Request.RawUrl;
            });
            string shop = Misc.host;
            Misc.host = host;
            // The finally restores the shop address even when call throws on the empty reply.
            try { call(); }
            finally { Misc.host = shop; }
            string url = seen.Result;
            listener.Stop();
            return url;
        }

        private static void SignUp(string name)
        {
            Credentials.username = name;
            Credentials.password = "Secret#123";
            Credentials.email = name + "@mail.test";
            // The server's Register2 stores the sent ssid as a known device, so the Login right
            // after it gets a token instead of "ssid".
            Assert.Equal(1, Credentials.Register());
            Assert.Equal(1, Credentials.Login());
        }

        [Fact]
        public void RegisterAcceptsANewSellerAndRefusesATakenNameOrEmail()
        {
            Credentials.username = "reg1";
            Credentials.password = "Secret#123";
            Credentials.email = "reg1@mail.test";
            Assert.Equal(1, Credentials.Register());

            Credentials.email = "other@mail.test";
            Assert.Equal(0, Credentials.Register());
            Assert.Equal("existing_user_login", Credentials.Response);

            Credentials.username = "reg2";
            Credentials.email = "reg1@mail.test";
            Assert.Equal(0, Credentials.Register());
            Assert.Equal("existing_user_email", Credentials.Response);

            // The password travels in the form body, never in the address that logs keep.
            Assert.DoesNotContain("Secret", UrlOf(() => Credentials.Register()));
        }

        [Fact]
        public void LoginKeepsTheTokenAndTellsEachRefusal()
        {
            SignUp("log1");
            Assert.True(Credentials.loggedIn);
            // The server makes tokens with Guid's "N" format: 32 hex digits, no dashes.
            Assert.Equal(32, Credentials._token.Length);

            Credentials.password = "Wrong#123";
            Assert.Equal(0, Credentials.Login());
            Assert.Equal("Login Failed", Credentials.Response);
            Assert.False(Credentials.loggedIn);

            // A device not yet confirmed for the account: with mail set, a code is mailed.
            Credentials.password = "Secret#123";
            Credentials.mail = true;
            // With no known device the server answers "ssid", which Login reports as -1; with mail
            // set, it stores a code from Random.Next(10000, 100000), always 5 digits.
            Edit(s => s.accounts[0].devices.Clear());
            Assert.Equal(-1, Credentials.Login());
            Assert.Equal(5, server.Load().accounts[0].code.Length);

            // Logins pass at min_version 2 and fail at 3, so the version the client sends is 2.
            Edit(s => s.min_version = 3);
            Assert.Equal(0, Credentials.Login());
            Assert.Equal("Version!", Credentials.Response);
            Assert.DoesNotContain("Secret", UrlOf(() => Credentials.Login()));
        }

        [Fact]
        public async Task GetUserFillsTheUserAndEverySection()
        {
            SignUp("usr1");
            Edit(s =>
            {
                s.accounts[0].profile.status = 1;
                s.accounts[0].profile.balance = "150000";
                s.deliveries.Add(new Delivery { id = 50, is_qs = 1, user = "usr1", status = "New" });
                s.invoices.Add(new InvoiceC { id = 51, user = "usr1", amount = 9000, status = "Confirmed" });
                s.withdrawals.Add(new WithdrawRow { id = 52, user = "usr1", amount = 7000, status = "OnHold" });
                s.tokens.Add(new Token { id = 53, user = "usr1", quantity = 2, status = "New" });
                // This row belongs to another user, so the single delivery asserted below shows
                // the server filters each section by name.
                s.deliveries.Add(new Delivery { id = 54, user = "someone else" });
                s.news = "Closed on Friday";
                s.is_on = 0;
                s.qs_on = 0;
            });

            await Misc.user.GetUser();

            Assert.Equal("usr1", Misc.user.name);
            Assert.Equal(1, Misc.user.status);
            Assert.Equal("150000", Misc.user.balance);
            Assert.Equal(50, Misc.deliveries.Single().id);
            Assert.Equal(0, Misc.user.is_on);
            Assert.Equal(51, Misc._invoices.Single().id);
            Assert.Equal(52, Misc._withdrawals.Single().id);
            Assert.Equal("Closed on Friday", Misc._news);
            Assert.Equal(53, Misc._tokens.Single().id);
            Assert.Equal(0, Misc.qs_on);
            Assert.True(Misc.user.version);

            // GetUser then gets "Version!" instead of the '%'-joined sections; version turns false
            // while the name filled earlier stays.
            Edit(s => s.min_version = 3);
            await Misc.user.GetUser();
            Assert.False(Misc.user.version);
            Assert.Equal("usr1", Misc.user.name);
        }

        [Fact]
        public void GetPricesReadsThePrices()
        {
            SignUp("prc1");
            // A zero price has to come through as 0 rather than the seeded 3400000.
            Edit(s => s.prices.us_epic = 0);
            Misc.GetPrices();
            Assert.Equal(1200000, Misc._prices.eu_time);
            Assert.Equal(0, Misc._prices.us_epic);
        }

        [Fact]
        public async Task FetchStocksWOrdersBringsTheStocksAndOnlyTheirOrders()
        {
            SignUp("stk1");
            Edit(s =>
            {
                // Only stock 60 is this user's. The server returns only undelivered orders
                // matching a stock on region, server, faction and is_classic, so only seeded order
                // 1 (EU, Silvermoon, Horde) qualifies.
                s.stocks.Add(new Stock { id = 60, user = "stk1", region = "EU", is_classic = "0", server = "Silvermoon", faction = "Horde", gold = 5000000, status = "Active" });
                s.stocks.Add(new Stock { id = 61, user = "other", region = "US", is_classic = "0", server = "Area 52", faction = "Horde", gold = 5000000, status = "Active" });
            });

            await Misc.FetchStocksWOrders();

            Assert.Equal(60, Misc.stocks.Single().id);
            Order order = Misc._orders.Single();
            Assert.Equal("Silvermoon", order.server);
            Assert.Equal("Horde", order.faction);
        }

        [Fact]
        public async Task GetQuickSellsFillsTheListAndAnEmptyReplyEmptiesIt()
        {
            SignUp("qck1");
            Edit(s => s.quick_sells.Add(new QuickSell { id = 70, user = "qck1", region = "EU", is_classic = "1", server = "Firemaw", faction = "Horde", status = "Ready", amount = 5000, price = "200000" }));
            await Misc.GetQuickSells();
            Assert.Equal("200000", Misc._quickSells.Single().price);

            // The seller deleted the last quick sale.
            Edit(s => s.quick_sells.Clear());
            await Misc.GetQuickSells();
            Assert.Null(Misc._quickSells);
        }

        [Fact]
        public async Task GetActiveSubOfferFindsTheActiveOneOrNone()
        {
            SignUp("sub1");
            // Starting from a non-null value shows that GetActiveSubOffer clears the field when no
            // sub-offer is active.
            Misc.subOffer = new SubO();
            await Misc.GetActiveSubOffer();
            Assert.Null(Misc.subOffer);

            // offer_id 1 is the first seeded order, which GetActiveSubOffer then loads as
            // Misc.activeOrder.
            Edit(s => s.sub_offers.Add(new SubO { id = 80, offer_id = 1, user = "sub1", amount = 200000, status = "Active", region = "EU", server = "Silvermoon", faction = "Horde", is_classic = "0" }));
            await Misc.GetActiveSubOffer();
            Assert.Equal(80, Misc.subOffer.id);
            Assert.Equal(1, Misc.activeOrder.id);
        }

        [Fact]
        public async Task SetUserSavesTheDetailsOnlyForTheRightPassword()
        {
            SignUp("set1");
            User details = new User { phone = "09120000000", bank_card = "6037991234567890", bank_shaba = "IR000000000000000000000000", bank_name = "Melli" };
            // The server finds the account for SendUser by loginUser and loginPass, not by token,
            // so the current Credentials.password decides the answer.
            await details.SetUser();
            Assert.True(details.done);
            Assert.Equal("6037991234567890", server.Load().accounts[0].profile.bank_card);

            // A wrong password matches no account; the reply "0" leaves done false.
            Credentials.password = "Wrong#123";
            await details.SetUser();
            Assert.False(details.done);
            // SetUser is async, so Wait makes UrlOf see the request before it restores the host.
            Assert.DoesNotContain("Wrong", UrlOf(() => details.SetUser().Wait()));
        }

        [Fact]
        public async Task SendChatStoresTheMessageWithTheUserAsSender()
        {
            SignUp("cht1");
            // true is sent as isOffer 1 and 42 as subid. The server does not check that the
            // sub-offer exists and takes the sender's name from the account found by token or
            // login.
            await Chat.SendChat("سلام", 42, true);
            ChatRow chat = server.Load().chats.Single();
            Assert.Equal("cht1", chat.sender);
            Assert.Equal("سلام", chat.message);
            Assert.Equal(42, chat.offer_id);
            Assert.Equal(1, chat.is_offer);
            Assert.DoesNotContain("Secret", UrlOf(() => Chat.SendChat("hi", 42, true).Wait()));
        }
    }
}
