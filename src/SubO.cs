/*
 * A property bag with no logic. It holds one record tied to an offer through offer_id, with
 * amount, price, ppu, status and time, plus the same region, server, faction and is_classic fields
 * that Stock uses, all kept as strings.
 */
using System.Windows;
namespace pellevel
{
    public class SubO
    {
        public int id { get; set; }

        public int offer_id { get; set; }
        public string user { get; set; }
        public int amount { get; set; }
        public float price { get; set; }
        public string status { get; set; }
        public int time { get; set; }
        public float ppu { get; set; }
        public string region { get; set; }
        public string server { get; set; }
        public string faction { get; set; }
        public string is_classic { get; set; }
        public string method { get; set; }
        public string character_name { get; set; }
    }
}
