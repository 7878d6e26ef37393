// Stand-in for WMI's System.Management, compiled in only where the build is not on Windows (Mono's
// own System.Management throws NotImplementedException). It holds just what Form1.MulGetHardwareInfo
// calls, and answers the Win32_PnPEntity query with the serial ports this machine has under a COM
// name: each entry COM<n> of the working directory (the links that stubs/ameba_board.py makes).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> entities = new List<ManagementObject>();
            if (queryString.EndsWith("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                string[] entries = Directory.GetFileSystemEntries(Directory.GetCurrentDirectory());
                Array.Sort(entries);
                foreach (string entry in entries)
                {
                    string name = Path.GetFileName(entry);
                    if (Regex.IsMatch(name, @"^COM\d{1,9}$"))
                    {
                        entities.Add(new ManagementObject("Serial port (" + name + ")"));
                    }
                }
            }
            return new ManagementObjectCollection(entities);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        List<ManagementObject> entities;

        internal ManagementObjectCollection(List<ManagementObject> entities)
        {
            this.entities = entities;
        }

        public IEnumerator GetEnumerator()
        {
            return entities.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string name)
        {
            properties["Name"] = name;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
