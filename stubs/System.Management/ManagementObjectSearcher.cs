// Stand-in for System.Management (WMI) off Windows, where Mono's throws NotImplementedException: only
// what Credentials.DeviceID calls. Win32_processor answers ProcessorID from /etc/machine-id (or the
// machine name), Win32_BaseBoard answers SerialNumber from the board serial where it can be read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (query.IndexOf("Win32_processor", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                values["ProcessorID"] = Read("/etc/machine-id") ?? Read("/var/lib/dbus/machine-id") ?? Environment.MachineName;
            }
            else if (query.IndexOf("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                values["SerialNumber"] = Read("/sys/class/dmi/id/board_serial");
            }
            // This stub returns one object for any query, with no properties when the class
            // matches neither branch; real WMI returns one object per matching instance.
            return new ManagementObjectCollection(new[] { new ManagementObject(values) });
        }

        private static string Read(string path)
        {
            try { return File.ReadAllText(path).Trim(); }
            catch (Exception) { return null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly ManagementObject[] items;

        internal ManagementObjectCollection(ManagementObject[] items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> values;

        internal ManagementObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string propertyName]
        {
            // A property that was never set gives null here, where the real indexer throws
            // ManagementException.
            get { object v; return values.TryGetValue(propertyName, out v) ? v : null; }
        }
    }
}
