// A stand-in for Windows' WMI (System.Management), which Mono does not implement: it holds only
// what WmiHandler calls, and answers "SELECT x FROM Class" from wmi.txt in the program's folder,
// one instance a line: the class, then Name=Value pairs, each after a ';'. A class not listed
// there has no instances; a property an instance doesn't list has no value (null).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            string cls = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.txt");
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines(data))
            {
                string[] parts = line.Split(';');
                if (!parts[0].Trim().Equals(cls, StringComparison.OrdinalIgnoreCase)) continue;
                ManagementObject instance = new ManagementObject();
                for (int i = 1; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    instance.properties[parts[i].Substring(0, eq).Trim()] = parts[i].Substring(eq + 1).Trim();
                }
                found.Add(instance);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { object value; properties.TryGetValue(propertyName, out value); return value; }
        }
    }
}
