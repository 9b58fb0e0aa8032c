/*
 * Holds one request as settable properties; RequestT reads status to pick its display, time as
 * Unix seconds, and price as a whole number.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace pellevel
{
    public class Request
    {
        public int id { get; set; }
        public string user { get; set; }
        public string title { get; set; }
        public string req { get; set; }
        public string rep { get; set; }
        public int price { get; set; }
        public string status { get; set; }
        public int time { get; set; }
    }
}
