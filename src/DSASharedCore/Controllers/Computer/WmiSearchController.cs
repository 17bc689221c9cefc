using static DSAUtility.DsaUtility;
using DSASharedCore.Models;
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using System.Linq;

namespace DSASharedCore.Controllers.Computer
{
    /// <summary>
    /// WMI search controller.
    /// </summary>
    public sealed class WmiSearchController : DSAUtility.LoggingBaseClass
    {
        /// <summary>
        /// Default WMI namespace
        /// </summary>
        public const string DEFAULT_NAMESPACE = @"root\CIMV2";

        /// <summary>
        /// Blank property value.
        /// </summary>
        private const string BLANK_PROPERTY_VALUE = "";

        /// <summary>
        /// Known WMI repository.
        /// </summary>
        private readonly Dictionary<string, WmiNamespace> _namespaces;

        /// <summary>
        /// Known WMI queries.
        /// </summary>
        private readonly Dictionary<string, List<WmiInstance>> _queries;

        /// <summary>
        /// Suppress logging
        /// </summary>
        public bool SuppressLogging { get; set; }

        /// <summary>
        /// OEM placeholders.
        /// </summary>
        private readonly String[] OemPlaceholders = new String[] { "To Be Filled By O.E.M.", "System Manufacturer", "System Product Name" };

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiSearchController"/> class for searching WMI
        /// </summary>
        public WmiSearchController()
        {
            _namespaces = new Dictionary<string, WmiNamespace>();
            _queries = new Dictionary<string, List<WmiInstance>>();
        }

        /// <summary>
        /// Search for a namespace.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <returns>Namespace object.</returns>
        public WmiNamespace SearchNamespace(String namespaceName)
        {
            // SuppressLogging is checked only here and in the two-or-three-argument SearchClass.
            // All other methods always trace.
            if(!SuppressLogging)
            {
                TraceMethodStart($"namespaceName: {namespaceName}");
            }

            if(_namespaces.ContainsKey(namespaceName))
            {
                if(!SuppressLogging)
                {
                    TraceMethodEnd();
                }
                return _namespaces[namespaceName];
            }

            WmiNamespace returnValue = new WmiNamespace(namespaceName);
            try
            {
                // Dictionary.Add throws on a duplicate key. The error is logged and the new
                // namespace object is still returned, just not cached.
                _namespaces.Add(namespaceName, returnValue);
            }
            catch(Exception e)
            {
                Logging.TraceError(e, GetType());
            }

            if(!SuppressLogging)
            {
                TraceMethodEnd();
            }
            return returnValue;
        }

        /// <summary>
        /// Search for a WMI class in the default namespace.
        /// </summary>
        /// <param name="className">Class name.</param>
        /// <returns>Class object.</returns>
        public WmiClass SearchClass(string className)
        {
            return SearchClass(DEFAULT_NAMESPACE, className);
        }

        /// <summary>
        /// Search for a WMI class.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <param name="className">Class name.</param>
        /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
        /// <returns>Class object.</returns>
        public WmiClass SearchClass(String namespaceName, string className, String instanceNameProperty = null)
        {
            if(!SuppressLogging)
            {
                TraceMethodStart($"namespaceName: {namespaceName}, className: {className}, instanceNameProperty: {instanceNameProperty}");
            }

            WmiNamespace wmiNamespace = SearchNamespace(namespaceName);
            // Classes are cached by name only. The instanceNameProperty of the first call that
            // creates a class decides how its instances are keyed. Later calls with another naming
            // property get that same earlier-keyed class.
            if(wmiNamespace.Classes.ContainsKey(className))
            {
                if(!SuppressLogging)
                {
                    TraceMethodEnd();
                }
                return wmiNamespace.Classes[className];
            }

            WmiClass returnValue = new WmiClass(wmiNamespace, className, instanceNameProperty);
            try
            {
                // Dictionary.Add throws on a duplicate key, so the key is checked again before
                // adding.
                if(!wmiNamespace.Classes.ContainsKey(className))
                {
                    wmiNamespace.Classes.Add(className, returnValue);
                }
            }
            catch(Exception e)
            {
                Logging.TraceError(e, GetType(), className ?? "");
            }

            if(!SuppressLogging)
            {
                TraceMethodEnd();
            }
            return returnValue;
        }

        /// <summary>
        /// Search for instances in a WMI class with a given property filter.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <param name="className">Class name.</param>
        /// <param name="filterProperty">Filter property name.</param>
        /// <param name="filterValue">Filter value.</param>
        /// <param name="filterMatch">Filter match type.</param>
        /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
        /// <returns>Class object.</returns>
        public WmiClass SearchClass(string namespaceName, string className, string filterProperty, string filterValue, SystemGatherNodeFilterMatch filterMatch = SystemGatherNodeFilterMatch.Exact, string instanceNameProperty = null)
        {
            TraceMethodStart($"namespaceName: {namespaceName}, className: {className}, filterProperty: {filterProperty}, filterValue: {filterValue}, filterMatch: {filterMatch}, instanceNameProperty: {instanceNameProperty}");

            // Unlike the other SearchClass overloads, this one never reads or writes the
            // namespace's class cache. Each call builds a new WmiClass and so runs a new WMI
            // query. Removing instances below therefore never changes the cached class.
            WmiClass returnValue = new WmiClass(SearchNamespace(namespaceName), className, instanceNameProperty);

            // If the filter property or the filter value is null or whitespace, no filtering
            // happens and every instance of the class is returned.
            if(!string.IsNullOrWhiteSpace(filterProperty) && !string.IsNullOrWhiteSpace(filterValue) && returnValue != null)
            {
                // Instances is created in the WmiClass constructor, so the null check only matters
                // for the Count test.
                if(returnValue.Instances?.Count > 0)
                {
                    // The keys are copied first because removing entries from a Dictionary while
                    // enumerating it throws.
                    var instanceNames = new List<string>(returnValue.Instances.Keys);
                    foreach(string instanceName in instanceNames)
                    {
                        string propertyValue = returnValue.Instance(instanceName)?.Property(filterProperty)?.Value?.ToString();
                        bool isMatch = false;
                        if(filterMatch == SystemGatherNodeFilterMatch.Contains)
                        {
                            // If the property is missing or its value is null, the lifted
                            // comparison null >= 0 is false, so the instance is removed. For
                            // example, filterValue "intel" keeps "Intel(R) Ethernet".
                            isMatch = propertyValue?.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                        else
                        {
                            // A missing property is also removed here, because the filter value is
                            // known to be non-blank and cannot equal null.
                            isMatch = String.Equals(propertyValue, filterValue, StringComparison.OrdinalIgnoreCase);
                        }
                        if(!isMatch)
                        {
                            returnValue.Instances.Remove(instanceName);
                        }
                    }
                }
            }

            TraceMethodEnd();
            return returnValue;
        }

        /// <summary>
        /// Search for a WMI instance within a class.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <param name="className">Class name.</param>
        /// <param name="instanceName">Instance name.</param>
        /// <returns>Instance object.</returns>
        public WmiInstance SearchInstance(String namespaceName, string className, string instanceName)
        {
            TraceMethodStart($"namespaceName: {namespaceName}, className: {className}, instanceName: {instanceName}");

            WmiInstance returnValue = null;
            // The class is fetched with default naming unless it is already cached. instanceName
            // must match the key form the cached class uses: either a relative path or the value
            // of its naming property.
            WmiClass wmiClass = SearchClass(namespaceName, className);
            if(wmiClass != null && wmiClass.Instances.ContainsKey(instanceName))
            {
                returnValue = wmiClass.Instances[instanceName];
            }

            TraceMethodEnd();
            return returnValue;
        }

        /// <summary>
        /// Search for an instance property within a namespace.
        /// </summary>
        /// <param name="className">Class name.</param>
        /// <param name="instanceName">Instance name.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property object.</returns>
        public WmiProperty SearchProperty(string className, string instanceName, string propertyName)
        {
            return SearchProperty(DEFAULT_NAMESPACE, className, instanceName, propertyName);
        }

        /// <summary>
        /// Search for an instance property within a namespace.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <param name="className">Class name.</param>
        /// <param name="instanceName">Instance name.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property object.</returns>
        public WmiProperty SearchProperty(string namespaceName, string className, string instanceName, string propertyName)
        {
            TraceMethodStart($"namespaceName: {namespaceName}, className: {className}, instanceName: {instanceName}, propertyName: {propertyName}");

            WmiProperty returnValue = null;
            WmiInstance wmiInstance = SearchInstance(namespaceName, className, instanceName);
            if(wmiInstance != null && wmiInstance.Properties.ContainsKey(propertyName))
            {
                returnValue = wmiInstance.Properties[propertyName];
            }

            TraceMethodEnd();
            return returnValue;
        }

        /// <summary>
        /// Execute a WMI query string.
        /// </summary>
        /// <param name="namespaceName">Namespace name.</param>
        /// <param name="queryString">Query string.</param>
        /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
        /// <returns></returns>
        public List<WmiInstance> ExecuteWmiQuery(String namespaceName, String queryString, String instanceNameProperty = null)
        {
            TraceMethodStart($"namespaceName: {namespaceName}, queryString: {queryString}, instanceNameProperty: {instanceNameProperty}");

            List<WmiInstance> returnValue = null;

            // The cache is keyed by the query string alone. A cached list is returned whatever
            // namespace or instanceNameProperty is passed in this call.
            if(_queries.ContainsKey(queryString))
            {
                returnValue = _queries[queryString];
            }
            else
            {
                WmiNamespace wmiNamespace = SearchNamespace(namespaceName);
                if(wmiNamespace != null)
                {
                    ObjectQuery query = new ObjectQuery(queryString);

                    using(ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(wmiNamespace.ManagementScope, query))
                    {
                        ManagementObjectCollection managementInstances = managementObjectSearcher.Get();

                        // An empty result leaves returnValue null and is not cached, so a query
                        // with no results runs again on every call. Callers must handle a null
                        // list.
                        if(managementInstances.Count > 0)
                        {
                            returnValue = new List<WmiInstance>();
                            foreach(ManagementBaseObject managementInstance in managementInstances)
                            {
                                if(managementInstance is ManagementObject managementObject)
                                {
                                    // Instances built here have no owning class, so their Class
                                    // property stays null.
                                    WmiInstance wmiInstance = new WmiInstance(managementObject, instanceNameProperty);
                                    returnValue.Add(wmiInstance);
                                }
                            }

                            try
                            {
                                // Dictionary.Add throws on a duplicate key, so the key is checked
                                // again before adding.
                                if(!_queries.ContainsKey(queryString))
                                {
                                    _queries.Add(queryString, returnValue);
                                }
                            }
                            catch(Exception e)
                            {
                                Logging.TraceError(e, GetType(), queryString ?? "");
                            }
                        }
                    }
                }
            }

            TraceMethodEnd();
            return returnValue;
        }

        /// <summary>
        /// Format a WMI property value to string type
        /// </summary>
        /// <param name="wmiProperty">WMI property</param>
        /// <param name="format">Format string to use when converting WMI property to string</param>
        /// <returns>String representing WMI property value</returns>
        public String FormatWmiPropertyValue(WmiProperty wmiProperty, String format = null)
        {
            TraceMethodStart($"format: {format}");

            string returnValue = wmiProperty?.Value?.ToString();

            // A null, missing or whitespace value becomes the blank value, so this method never
            // returns null.
            if(string.IsNullOrWhiteSpace(returnValue))
            {
                returnValue = BLANK_PROPERTY_VALUE;
            }

            if(!string.IsNullOrWhiteSpace(format))
            {
                // The value is passed as argument {0}. Format "{0} MHz" with value "2400" gives
                // "2400 MHz", and a blank value gives " MHz". A format string with unbalanced
                // braces or an index above 0 throws FormatException.
                returnValue = string.Format(format, returnValue);
            }

            TraceMethodEnd(returnValue ?? "");
            return returnValue;
        }

        /// <summary>
        /// Get driver property.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        /// <param name="wmiDriverProperty">Driver WMI property to get.</param>
        /// <returns>Driver property value.</returns>
        public String GetDriverProperty(String deviceId, WmiDriverProperty wmiDriverProperty)
        {
            TraceMethodStart($"deviceId: {deviceId}, wmiDriverProperty: {wmiDriverProperty}");

            string returnValue = null;

            if(!string.IsNullOrWhiteSpace(deviceId))
            {
                //Get driver data from WMI
                try
                {
                    // The three-argument call binds to the cached overload, with "DeviceID" as the
                    // naming property. This keys instances by device ID, so Instance(deviceId) can
                    // find them, as long as no earlier call cached this class with another naming
                    // property.
                    WmiInstance wmiInstance = SearchClass(DEFAULT_NAMESPACE, "Win32_PnPSignedDriver", "DeviceID")?.Instance(deviceId);
                    // An unknown device or missing property yields "" from FormatWmiPropertyValue.
                    // Null is returned only for a blank deviceId, a thrown exception, or an enum
                    // value not listed here.
                    switch(wmiDriverProperty)
                    {
                        case WmiDriverProperty.DeviceLocation:
                            returnValue = FormatWmiPropertyValue(wmiInstance?.Property("Location"));
                            break;
                        case WmiDriverProperty.DriverDate:
                            returnValue = FormatWmiPropertyValue(wmiInstance?.Property("DriverDate"));
                            break;
                        case WmiDriverProperty.DriverName:
                            returnValue = FormatWmiPropertyValue(wmiInstance?.Property("DriverName"));
                            break;
                        case WmiDriverProperty.DriverProviderName:
                            returnValue = FormatWmiPropertyValue(wmiInstance?.Property("DriverProviderName"));
                            break;
                        case WmiDriverProperty.DriverVersion:
                            returnValue = FormatWmiPropertyValue(wmiInstance?.Property("DriverVersion"));
                            break;
                    }
                }
                catch(Exception e)
                {
                    Logging.TraceError(e, GetType());
                }
            }

            TraceMethodEnd(returnValue ?? "");
            return returnValue;
        }

        /// <summary>
        /// If the input value is an OEM placeholder string, then return an empty string. Or, if the input is null, return null.
        /// Otherwise, return the input value passed in.
        /// </summary>
        /// <param name="input">Input value to fix</param>
        /// <returns>Output value may differ from input value.</returns>
        public string FixOemPlaceholders(string input)
        {
            String returnValue = input;

            if(input != null)
            {
                foreach(String placeholder in OemPlaceholders)
                {
                    // The match is a case-insensitive substring test, so "System Product Name v2"
                    // also counts as a placeholder. Any match gives null, not an empty string.
                    if(input.ToLowerInvariant().Contains(placeholder.ToLowerInvariant()))
                    {
                        returnValue = null;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Input "Intel Corporation" is changed to "Intel". Or, if the input is null, return input.
        /// Otherwise, return the input value passed in.
        /// </summary>
        /// <param name="input">Input value to fix</param>
        /// <returns>Output value may differ from input value.</returns>
        public string FixIntelCorporation(string input)
        {
            String returnValue = input;

            string comparisonString = "intel corporation";

            // The lower-case Contains test only skips the regex when there is nothing to replace.
            // The replacement itself ignores case, so "INTEL CORPORATION" becomes "Intel".
            if(input != null && input.ToLowerInvariant().Contains(comparisonString))
            {
                returnValue = Regex.Replace(input, "Intel Corporation", "Intel", RegexOptions.IgnoreCase);
            }

            return returnValue;
        }

        /// <summary>
        /// Fix trailing string after start of string "NUC".
        /// </summary>
        /// <param name="input">Input value to fix.</param>
        /// <returns>Output value may differ from input value.</returns>
        public string FixNucNaming(string input)
        {
            String returnValue = input;

            // The prefix test is case-sensitive because ignoreCase is false. "NUC8i7BEH" becomes
            // "NUC", while "nuc8i7beh" is left as is.
            if(input != null && input.StartsWith("NUC", false, System.Globalization.CultureInfo.InvariantCulture))
            {
                returnValue = "NUC";
            }

            return returnValue;
        }

        /// <summary>
        /// Perform all of the various computerSystem value fixes to produce a clean display value for the UI.
        /// </summary>
        /// <param name="input">Input value to fix.</param>
        /// <returns>Output value may differ from input value</returns>
        public string FixComputerSystemValue(string input)
        {
            // Placeholders are checked first so a placeholder becomes null, and the later steps
            // pass null through unchanged. The Intel step runs before the NUC step. "Intel
            // Corporation NUC" becomes "Intel NUC", which does not start with "NUC" and is kept.
            return FixNucNaming(FixIntelCorporation(FixOemPlaceholders(input)));
        }

        /// <summary>
        /// WMI namespace.
        /// </summary>
        public class WmiNamespace
        {
            /// <summary>
            /// Namespace name.
            /// </summary>
            public string Name { get; set; }
            
            /// <summary>
            /// Known WMI classes.
            /// </summary>
            public Dictionary<string, WmiClass> Classes { get; }

            /// <summary>
            /// Namespace for this namespace.
            /// </summary>
            public ManagementScope ManagementScope { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="WmiNamespace"/> class.
            /// </summary>
            /// <param name="namespaceName">Namespace name.</param>
            public WmiNamespace(String namespaceName = DEFAULT_NAMESPACE)
            {
                Name = namespaceName;
                Classes = new Dictionary<string, WmiClass>();

                // The scope is only created here. It connects when a searcher first runs a query
                // against it.
                ManagementScope = new ManagementScope(namespaceName);
            }
        }

        /// <summary>
        /// WMI class.
        /// </summary>
        public class WmiClass
        {
            /// <summary>
            /// Namespace.
            /// </summary>
            public WmiNamespace Namespace { get; }

            /// <summary>
            /// Class name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Known WMI instances.
            /// </summary>
            public Dictionary<string, WmiInstance> Instances { get; }

            /// <summary>
            /// WMI select query.
            /// </summary>
            public SelectQuery SelectQuery { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="WmiClass"/> class.
            /// </summary>
            /// <param name="wmiNamespace">Namespace.</param>
            /// <param name="className">Class name.</param>
            /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
            public WmiClass(WmiNamespace wmiNamespace, string className, String instanceNameProperty = null)
            {
                Namespace = wmiNamespace;
                Name = className;
                Instances = new Dictionary<string, WmiInstance>();

                // A SelectQuery built from a class name selects every instance and property of
                // that class. The WMI query runs inside this constructor, so creating a WmiClass
                // can be slow and can throw.
                SelectQuery = new SelectQuery(className);
                using(ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(Namespace.ManagementScope, SelectQuery))
                {
                    foreach(ManagementBaseObject managementInstance in managementObjectSearcher.Get())
                    {
                        if(managementInstance is ManagementObject managementObject)
                        {
                            WmiInstance wmiInstance = new WmiInstance(this, managementObject, instanceNameProperty);
                            try
                            {
                                // Instances are keyed by their Name. When two instances share a
                                // name, the first one is kept and the duplicate is only logged.
                                Instances.Add(wmiInstance.Name, wmiInstance);
                            }
                            catch(Exception e)
                            {
                                Logging.TraceError(e, GetType(), wmiInstance.Name ?? "");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Retrieve a known WMI instance from this class.
            /// </summary>
            /// <param name="instanceName">Instance name to find.</param>
            /// <returns>WMI instance object.</returns>
            public WmiInstance Instance(String instanceName)
            {
                // Returns null instead of throwing when the name is not known.
                if(Instances.ContainsKey(instanceName))
                {
                    return Instances[instanceName];
                }

                return null;
            }
        }

        /// <summary>
        /// WMI instance.
        /// </summary>
        public class WmiInstance
        {
            /// <summary>
            /// Class.
            /// </summary>
            public WmiClass Class { get; }

            /// <summary>
            /// Instance name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Instance properties.
            /// </summary>
            public Dictionary<string, WmiProperty> Properties { get; }

            /// <summary>
            /// WMI management object.
            /// </summary>
            public ManagementObject ManagementObject { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="WmiInstance"/> class.
            /// </summary>
            /// <param name="wmiClass">WMI class.</param>
            /// <param name="managementObject">WMI management object.</param>
            /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
            public WmiInstance(WmiClass wmiClass, ManagementObject managementObject, string instanceNameProperty = null)
                :this(managementObject, instanceNameProperty)
            {
                Class = wmiClass;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="WmiInstance"/> class.
            /// </summary>
            /// <param name="managementObject">WMI management object.</param>
            /// <param name="instanceNameProperty">Property name to use as instance name. Null for default instance name.</param>
            public WmiInstance(ManagementObject managementObject, string instanceNameProperty = null)
            {
                Properties = new Dictionary<string, WmiProperty>();

                ManagementObject = managementObject;
                // By default, the name is the object's relative path, such as a class name
                // followed by its key property values.
                Name = managementObject.Path.RelativePath;
                foreach(PropertyData propertyData in ManagementObject.Properties)
                {
                    WmiProperty wmiProperty = new WmiProperty(propertyData);
                    try
                    {
                        Properties.Add(wmiProperty.Name, wmiProperty);
                    }
                    catch(Exception e)
                    {
                        Logging.TraceError(e, GetType(), wmiProperty.Name ?? "");
                    }

                    // The naming property replaces the path-based name only when its value is
                    // non-null. An instance whose naming property is null keeps its relative path.
                    // The name is set even if adding the property above failed.
                    if(wmiProperty.Name == instanceNameProperty && wmiProperty.Value != null)
                    {
                        Name = wmiProperty.Value.ToString();
                    }
                }
            }

            /// <summary>
            /// Retrieve a known WMI property.
            /// </summary>
            /// <param name="propertyName">Property name to find.</param>
            /// <returns>WMI property object.</returns>
            public WmiProperty Property(String propertyName)
            {
                // Returns null instead of throwing when the property is not known. Property names
                // are case-sensitive here because the dictionary uses the default comparer.
                if(Properties.ContainsKey(propertyName))
                {
                    return Properties[propertyName];
                }

                return null;
            }
        }

        /// <summary>
        /// WMI property.
        /// </summary>
        public class WmiProperty
        {
            /// <summary>
            /// Property name.
            /// </summary>
            public string Name;

            /// <summary>
            /// Property value.
            /// </summary>
            public object Value;

            /// <summary>
            /// WMI property data.
            /// </summary>
            public PropertyData PropertyData;

            /// <summary>
            /// Initializes a new instance of the <see cref="WmiProperty"/> class.
            /// </summary>
            /// <param name="propertyData">WMI property data.</param>
            public WmiProperty(PropertyData propertyData)
            {
                Name = propertyData.Name;
                // Value is read once here, so later changes to the WMI object are not reflected.
                Value = propertyData.Value;
                PropertyData = propertyData;
            }
        }
    }
}
