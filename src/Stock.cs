/*
 * Holds one stock entry as settable properties. The gold amount, id and time are stored as
 * integers, and every other field, including is_classic, is stored as a string.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace pellevel
{
    public class Stock
    {
        public int id { get; set; }
        public string user { get; set; }
        public string region { get; set; }
        public string is_classic { get; set; }
        public string server { get; set; }
        public string faction { get; set; }
        public int gold { get; set; }
        public int time { get; set; }
        public string status { get; set; }
    }
}
