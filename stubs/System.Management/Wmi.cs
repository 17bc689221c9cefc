// Stand-in for Windows Management Instrumentation (System.Management), a Windows host facility that
// Mono does not provide. It answers WQL "SELECT <properties|*> FROM <class> [WHERE <condition> [AND ...]]"
// from a machine description: a JSON file, named by the environment variable WMI_MACHINE_FILE, that
// maps each WMI class name to the list of its instances (objects of property values).
// Only the members that DSA calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    /// <summary>
    /// Answers WQL select queries from a JSON machine file instead of WMI: Get parses the query,
    /// keeps each class instance that meets every condition, and returns its selected properties.
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementScope
    {
        /// <summary>
        /// The namespace; the machine description holds the classes of one namespace.
        /// </summary>
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; protected set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className) : base("SELECT * FROM " + className)
        {
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string relativePath)
        {
            RelativePath = relativePath;
        }

        public string RelativePath { get; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            _properties = properties;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string relativePath, List<PropertyData> properties)
        {
            Path = new ManagementPath(relativePath);
            Properties = new PropertyDataCollection(properties);
        }

        public ManagementPath Path { get; }

        public PropertyDataCollection Properties { get; }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string relativePath, List<PropertyData> properties) : base(relativePath, properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex SelectRegex = new Regex(@"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ConditionRegex = new Regex(@"^\s*(?<property>\w+)\s*(?<operator>=|<>|!=|\bLIKE\b)\s*(?:'(?<text>[^']*)'|""(?<text>[^""]*)""|(?<number>-?\d+)|(?<bool>TRUE|FALSE))\s*$", RegexOptions.IgnoreCase);

        private readonly ObjectQuery _query;

        /// <summary>
        /// The scope is ignored in this stub, unlike System.Management, which connects to the
        /// scope's namespace.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            var match = SelectRegex.Match(_query.QueryString ?? "");
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + _query.QueryString);
            }

            var className = match.Groups["class"].Value;
            var selected = match.Groups["properties"].Value.Trim() == "*"
                ? null
                : match.Groups["properties"].Value.Split(',').Select(p => p.Trim()).ToList();
            // Only AND-joined =, <>, != and LIKE conditions are read, compared as case-insensitive
            // text; OR, NOT, < or > give a ManagementException here, where WQL accepts them.
            var conditions = match.Groups["where"].Success
                ? Regex.Split(match.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(ParseCondition).ToList()
                : new List<Func<JObject, bool>>();

            var instances = (LoadMachine().Properties().FirstOrDefault(p => string.Equals(p.Name, className, StringComparison.OrdinalIgnoreCase))?.Value as JArray)
                            ?? new JArray();
            var result = new List<ManagementBaseObject>();
            var index = 0;
            foreach (var instance in instances.OfType<JObject>())
            {
                if (conditions.All(condition => condition(instance)))
                {
                    var properties = instance.Properties()
                        .Where(p => selected == null || selected.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
                        .Select(p => new PropertyData(p.Name, ToValue(p.Value)))
                        .ToList();
                    // The instance is named by its position in the class list, not by its key
                    // properties as in WMI.
                    result.Add(new ManagementObject($"{className}.Index={index}", properties));
                }

                index++;
            }

            return new ManagementObjectCollection(result);
        }

        public void Dispose()
        {
        }

        private static JObject LoadMachine()
        {
            var file = Environment.GetEnvironmentVariable("WMI_MACHINE_FILE");
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
            {
                throw new ManagementException("No machine description: set WMI_MACHINE_FILE to a machine JSON file");
            }

            return JObject.Parse(File.ReadAllText(file));
        }

        private static Func<JObject, bool> ParseCondition(string condition)
        {
            var match = ConditionRegex.Match(condition);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query condition: " + condition);
            }

            var property = match.Groups["property"].Value;
            var op = match.Groups["operator"].Value.ToUpperInvariant();
            var expected = match.Groups["text"].Success ? match.Groups["text"].Value
                : match.Groups["number"].Success ? match.Groups["number"].Value
                : match.Groups["bool"].Value;
            var like = new Regex("^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return instance =>
            {
                var token = instance.Properties().FirstOrDefault(p => string.Equals(p.Name, property, StringComparison.OrdinalIgnoreCase))?.Value;
                var actual = token == null || token.Type == JTokenType.Null ? null : token.ToString();
                switch (op)
                {
                    case "LIKE":
                        return actual != null && like.IsMatch(actual);
                    case "=":
                        return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                    default:
                        return !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                }
            };
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer:
                    // Every JSON integer comes back as a long, unlike WMI, which gives each
                    // property its CIM type such as uint, so a cast to uint throws here.
                    return token.Value<long>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Array:
                    return token.Select(t => t.ToString()).ToArray();
                case JTokenType.Null:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
