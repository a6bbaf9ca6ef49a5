// Stand-in for System.Management (WMI) off Windows, with only what the collector calls. A query
// "SELECT * FROM <class>" is answered with the instances kept in the folder that the
// WMI_INSTANCES setting names: one file per instance under <folder>/<class>/, each line holding
// one property as Name=Value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    m_properties[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
        }

        /// <summary>
        /// The property's value, or null when the instance does not have it.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return m_properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_className;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            Match match = Regex.Match(queryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ArgumentException("Only SELECT * FROM <class> is supported: " + queryString);
            m_className = match.Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            string folder = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(Path.Combine(folder, m_className)))
            {
                foreach (string path in Directory.GetFiles(Path.Combine(folder, m_className)))
                    objects.Add(new ManagementObject(path));
            }
            return new ManagementObjectCollection(objects);
        }
    }
}
