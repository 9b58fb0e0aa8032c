/*
 * Holds the price settings that Misc.GetPrices reads from the server's JSON reply, with separate
 * eu and us values and an email string.
 */
namespace pellevel
{
    public class Prices
    {
        public int eu_time { get; set; }
        public int us_time { get; set; }
        public int eu_basic { get; set; }
        public int us_basic { get; set; }
        public int eu_heroic { get; set; }
        public int us_heroic { get; set; }
        public int eu_epic { get; set; }
        public int us_epic { get; set; }
        public string email { get; set; }
    }
}
