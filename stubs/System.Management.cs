// Stand-in for WMI (System.Management), which is a Windows service: only the members that
// EvmTestForm.MulGetHardwareInfo calls. It answers a query on Win32_PnPEntity with one entity per serial
// port of this machine, that is each entry named COMn in the working folder (a device or link, as the EVM
// stand-in makes), named "USB Serial Port (COMn)". Other classes have no objects.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string m_Query;

        public ManagementObjectSearcher(string query)
        {
            m_Query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementBaseObject> objects = new List<ManagementBaseObject>();
            if (Regex.IsMatch(m_Query, @"\sfrom\s+Win32_PnPEntity\b", RegexOptions.IgnoreCase))
            {
                string[] entries = Directory.GetFileSystemEntries(".", "COM*");
                Array.Sort(entries, StringComparer.Ordinal);
                foreach (string entry in entries)
                {
                    string port = Path.GetFileName(entry);
                    if (Regex.IsMatch(port, @"^COM\d+$"))
                        objects.Add(new ManagementBaseObject("Name", "USB Serial Port (" + port + ")"));
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : ReadOnlyCollection<ManagementBaseObject>
    {
        internal ManagementObjectCollection(IList<ManagementBaseObject> objects) : base(objects)
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly PropertyDataCollection m_Properties = new PropertyDataCollection();

        internal ManagementBaseObject(string name, object value)
        {
            m_Properties.Add(name, new PropertyData(value));
        }

        public PropertyDataCollection Properties
        {
            get { return m_Properties; }
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> m_Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string name, PropertyData property)
        {
            m_Properties.Add(name, property);
        }

        // null where the object has no such property
        public PropertyData this[string name]
        {
            get
            {
                PropertyData property;
                m_Properties.TryGetValue(name, out property);
                return property;
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
