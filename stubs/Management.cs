// Stand-in for WMI (System.Management): Windows Management does not exist on this machine and
// Mono's System.Management only throws. One in-process store keeps instances by class and answers
// the WQL that the library gives it: SELECT * or a property list FROM a class, with an optional
// WHERE of Name = "text" or Name = number conditions joined by OR, compared without case.
// ManagementStore.Put and Remove play the device's part; a Win32_PnPEntity put or removed raises a
// Win32_DeviceChangeEvent with EventType 2 or 3 to each started watcher whose query it matches.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// This stub ignores the path; in System.Management the path names the WMI namespace that
        /// searchers and watchers bound to the scope work in.
        /// </summary>
        public ManagementScope(string path) { }
    }

    public class WqlObjectQuery
    {
        private const string Condition = @"(?<name>\w+)\s*=\s*(?<value>""(?:\\.|[^""\\])*""|-?\d+)";

        private static readonly Regex s_query = new Regex(
            @"^\s*SELECT\s+(?<select>\*|\w+(?:\s*,\s*\w+)*)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+"
            + Condition + @"(?:\s+OR\s+" + Condition + @")*)?\s*$",
            RegexOptions.IgnoreCase);

        private readonly string m_className;
        private readonly string[] m_selected;
        private readonly List<KeyValuePair<string, string>> m_conditions = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// This stub parses the query here and throws ArgumentException for anything outside its
        /// small grammar, whereas System.Management's WqlObjectQuery only keeps the string and
        /// leaves a bad query to fail when it is run.
        /// </summary>
        public WqlObjectQuery(string queryString)
        {
            Match match = s_query.Match(queryString);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported WQL: " + queryString);
            }
            m_className = match.Groups["class"].Value;
            string selected = match.Groups["select"].Value;
            m_selected = selected == "*" ? null : selected.Split(',').Select(name => name.Trim()).ToArray();
            CaptureCollection values = match.Groups["value"].Captures;
            for (int i = 0; i < values.Count; i++)
            {
                string value = values[i].Value;
                if (value.StartsWith("\""))
                {
                    value = Regex.Replace(value.Substring(1, value.Length - 2), @"\\(.)", "$1");
                }
                m_conditions.Add(new KeyValuePair<string, string>(match.Groups["name"].Captures[i].Value, value));
            }
        }

        internal bool Matches(ManagementBaseObject instance)
        {
            return string.Equals(instance.ClassName, m_className, StringComparison.OrdinalIgnoreCase)
                && (m_conditions.Count == 0 || m_conditions.Any(condition => string.Equals(
                    Convert.ToString(instance[condition.Key], CultureInfo.InvariantCulture),
                    condition.Value, StringComparison.OrdinalIgnoreCase)));
        }

        internal ManagementObject Select(ManagementBaseObject instance)
        {
            IEnumerable<PropertyData> properties = instance.Properties;
            if (m_selected != null)
            {
                properties = properties.Where(property => m_selected.Contains(property.Name, StringComparer.OrdinalIgnoreCase));
            }
            return new ManagementObject(instance.ClassName, properties.ToDictionary(property => property.Name, property => property.Value));
        }
    }

    public class WqlEventQuery : WqlObjectQuery
    {
        public WqlEventQuery(string queryString) : base(queryString) { }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className, IDictionary<string, object> properties)
        {
            ClassName = className;
            Properties = new PropertyDataCollection(properties);
        }

        internal string ClassName { get; private set; }

        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, IDictionary<string, object> properties)
            : base(className, properties) { }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly Dictionary<string, PropertyData> m_properties =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDataCollection(IDictionary<string, object> properties)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                m_properties[property.Key] = new PropertyData(property.Key, property.Value);
            }
        }

        /// <summary>
        /// A property that the instance was not given reads as null, as an unset one does in WMI.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData property;
                // An unknown name gives a PropertyData with a null value in this stub, unlike
                // System.Management, where a name the class does not define throws
                // ManagementException.
                return m_properties.TryGetValue(propertyName, out property) ? property : new PropertyData(propertyName, null);
            }
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return m_properties.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        /// <summary>
        /// Here Type is the value's runtime type, or object when the value is null; in
        /// System.Management PropertyData.Type is a CimType giving the property's declared WMI
        /// type.
        /// </summary>
        public Type Type
        {
            get { return Value == null ? typeof(object) : Value.GetType(); }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly WqlObjectQuery m_query;

        public ManagementObjectSearcher(ManagementScope scope, WqlObjectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(ManagementStore.Find(m_query));
        }

        public void Dispose() { }
    }

    /// <summary>
    /// The found instances; there is no enumerator of Windows' to release, so Dispose does nothing.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        internal ManagementObjectCollection(IEnumerable<ManagementObject> instances) : base(instances) { }

        public void Dispose() { }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery m_query;

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            m_query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            ManagementStore.Watch(this, true);
        }

        public void Stop()
        {
            ManagementStore.Watch(this, false);
        }

        public void Dispose()
        {
            Stop();
        }

        internal void Deliver(ManagementBaseObject newEvent)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler != null && m_query.Matches(newEvent))
            {
                handler(this, new EventArrivedEventArgs(newEvent));
            }
        }
    }

    /// <summary>
    /// The device's side: puts and removes instances; events reach the watchers on the caller's thread.
    /// </summary>
    public static class ManagementStore
    {
        private static readonly List<ManagementObject> s_instances = new List<ManagementObject>();
        private static readonly List<ManagementEventWatcher> s_watchers = new List<ManagementEventWatcher>();

        public static ManagementObject Put(string className, IDictionary<string, object> properties)
        {
            ManagementObject instance = new ManagementObject(className, properties);
            lock (s_instances)
            {
                s_instances.Add(instance);
            }
            RaiseDeviceChange(instance, 2);
            return instance;
        }

        public static void Remove(ManagementObject instance)
        {
            lock (s_instances)
            {
                s_instances.Remove(instance);
            }
            RaiseDeviceChange(instance, 3);
        }

        internal static List<ManagementObject> Find(WqlObjectQuery query)
        {
            lock (s_instances)
            {
                return s_instances.Where(query.Matches).Select(query.Select).ToList();
            }
        }

        internal static void Watch(ManagementEventWatcher watcher, bool started)
        {
            lock (s_instances)
            {
                s_watchers.Remove(watcher);
                if (started)
                {
                    s_watchers.Add(watcher);
                }
            }
        }

        private static void RaiseDeviceChange(ManagementObject instance, int eventType)
        {
            if (!string.Equals(instance.ClassName, "Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            ManagementBaseObject newEvent = new ManagementBaseObject(
                "Win32_DeviceChangeEvent", new Dictionary<string, object> { { "EventType", eventType } });
            List<ManagementEventWatcher> watchers;
            lock (s_instances)
            {
                watchers = s_watchers.ToList();
            }
            foreach (ManagementEventWatcher watcher in watchers)
            {
                watcher.Deliver(newEvent);
            }
        }
    }
}
