/*
 * Holds one quick sell as the server's JSON gives it; Quick shows its fields and sends its id back
 * as subid, id or order_id.
 */
namespace pellevel
{
    public class QuickSell
    {
        public int id { get; set; }
        public string date { get; set; }
        public string user { get; set; }
        public string region { get; set; }
        public string is_classic { get; set; }
        public string server { get; set; }
        public string faction { get; set; }
        public string status { get; set; }
        public string method { get; set; }
        public int amount { get; set; }
        public string price { get; set; }
        public string character_name { get; set; }
    }
}
