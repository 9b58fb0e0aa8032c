/*
 * Holds one delivery record. DeliveryT reads its time, status and is_qs to build its display.
 */
using Newtonsoft.Json.Linq;

namespace pellevel
{
    public class Delivery
    {
        public int id { get; set; }
        public int is_qs { get; set; }
        public int subid { get; set; }
        public string user { get; set; }
        public int time { get; set; }
        public string status { get; set; }

    }
}
