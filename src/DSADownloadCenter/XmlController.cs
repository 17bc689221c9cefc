using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using static DSADownloadCenter.DownloadCenterTypes;
using OperatingSystem = DSADownloadCenter.DownloadCenterTypes.OperatingSystem;

namespace DSADownloadCenter
{
    /// <summary>
    /// Controller for managing tasks related to XML files.
    /// </summary>
    public class XmlController
    {
        #region Public Methods - ReadXXXValue

        /// <summary>
        /// Attempts to convert a string to a nullable integer.  If the string does not represent an integer,
        /// it just outputs null.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output nullable integer.</param>
        /// <returns>True if XmlNode was an integer value, otherwise false.</returns>
        public bool ReadIntValue(XmlNode xmlNode, out int? value)
        {
            value = null;
            if (xmlNode != null)
            {
                // Surrounding whitespace is trimmed, so " 42 " yields 42. Text outside int range,
                // such as 3000000000, fails and leaves null.
                if (int.TryParse(xmlNode.InnerText?.Trim(), out int tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a integer.  If the string does not represent an integer, 
        /// it outputs the default value.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output integer (default 0).</param>
        /// <returns>True if XmlNode was an assigned integer value, otherwise false.</returns>
        public bool ReadIntValue(XmlNode xmlNode, out int value)
        {
            // Unlike the nullable overload, a failure leaves 0. Only the return value tells a
            // missing value apart from a real zero.
            value = 0;
            if (xmlNode != null)
            {
                if (int.TryParse(xmlNode.InnerText?.Trim(), out int tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a nullable long.  If the string does not represent a long,
        /// it just outputs null.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output nullable long.</param>
        /// <returns>True if XmlNode was a long value, otherwise false.</returns>
        public bool ReadLongValue(XmlNode xmlNode, out long? value)
        {
            value = null;
            if (xmlNode != null)
            {
                // Text outside long range fails and leaves null.
                if (long.TryParse(xmlNode.InnerText?.Trim(), out long tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a string.  If the string is null or empty,
        /// it just outputs null.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output string value.</param>
        /// <returns>True if XmlNode was a string value, otherwise false.</returns>
        public bool ReadStringValue(XmlNode xmlNode, out string value)
        {
            value = null;
            // Whitespace-only text counts as missing: value stays null and false is returned.
            // InnerText joins the text of all descendants, so a node with child elements yields
            // their combined text.
            if (!string.IsNullOrWhiteSpace(xmlNode?.InnerText?.Trim()))
            {
                value = xmlNode.InnerText.Trim();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a date/time.  If the string does not 
        /// represent a date/time, it just outputs null.
        /// </summary>
        /// <param name="xmlNode">Node to read.</param>
        /// <param name="value">Output date/time value.</param>
        /// <returns>True if node was a date/time value, otherwise false.</returns>
        public bool ReadDateTimeValue(XmlNode xmlNode, out DateTime? value)
        {
            value = null;
            if (!String.IsNullOrWhiteSpace(xmlNode?.InnerText?.Trim()))
            {
                try
                {
                    // en-US is fixed, so dates are read month before day whatever the machine
                    // culture; this matches DateTimeValueAsXmlNode. A parse exception is swallowed
                    // and reported as false.
                    value = DateTime.Parse(xmlNode.InnerText.Trim(), new CultureInfo("en-US"));
                    return true;
                }
                catch
                {
                    // Continue
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a boolean.  If the string does not represent a boolean, 
        /// it outputs the default value.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output boolean value (default False).</param>
        /// <returns>True if XmlNode was an assigned boolean value, otherwise false.</returns>
        public bool ReadBoolValue(XmlNode xmlNode, out bool value)
        {
            value = false;
            if (xmlNode != null)
            {
                // bool.TryParse accepts only true or false, in any letter case. "1", "0" or "yes"
                // fail and leave false.
                if (bool.TryParse(xmlNode.InnerText?.Trim(), out bool tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a nullable boolean.  The string "Unknown" outputs null;
        /// if the string does not represent a boolean, it outputs false.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="value">Output nullable boolean value.</param>
        /// <returns>True if XmlNode was a boolean value or "Unknown", otherwise false.</returns>
        public bool ReadBoolValue(XmlNode xmlNode, out bool? value)
        {
            value = false;
            if (xmlNode != null)
            {
                // "Unknown" is matched case-sensitively and maps to null, the same text the
                // nullable BoolValueAsXmlNode writes for null. Any other text that is not true or
                // false yields false, and the method returns false.
                if (xmlNode.InnerText.Trim() == "Unknown")
                {
                    value = null;
                    return true;
                }
                if (bool.TryParse(xmlNode.InnerText.Trim(), out bool tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a FileType.  If the string does not represent a 
        /// FileType, it outputs Unknown FileType.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="fileType">Output FileType value (default Unknown).</param>
        /// <returns>True if XmlNode was an assigned FileType value, otherwise false.</returns>
        public bool ReadFileTypeValue(XmlNode xmlNode, out FileType fileType)
        {
            fileType = FileType.Unknown;
            if (xmlNode == null)
            {
                return false;
            }
            // TypeId is numeric. The cast happens before the defined-value check, so an undefined
            // number is left in fileType even though false is returned.
            if (!int.TryParse(xmlNode.InnerText?.Trim(), out int tempValue))
            {
                return false;
            }
            fileType = (FileType)tempValue;

            return Enum.IsDefined(typeof(FileType), fileType);
        }

        /// <summary>
        /// Attempts to convert a string to a LanguageCode.  If the string does not represent a 
        /// LanguageCode, it outputs Unknown LanguageCode.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="languageCode">Output LanguageCode value (default Unknown).</param>
        /// <returns>True if XmlNode was an assigned LanguageCode value, otherwise false.</returns>
        public bool ReadLanguageCodeValue(XmlNode xmlNode, out LanguageCode languageCode)
        {
            languageCode = LanguageCode.Unknown;
            if (xmlNode != null)
            {
                foreach (LanguageCode langCode in Enum.GetValues(typeof(LanguageCode)))
                {
                    // Names are compared exactly and case-sensitively. Numeric text never matches,
                    // because defined values print as their names.
                    if (langCode.ToString() == xmlNode.InnerText?.Trim())
                    {
                        languageCode = langCode;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a FileOperatingSystem.  If the string does not represent a 
        /// FileOperatingSystem, it outputs Unknown FileOperatingSystem.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="os">Output FileOperatingSystem value (default Unknown).</param>
        /// <returns>True if XmlNode was an assigned FileOperatingSystem value, otherwise false.</returns>
        public bool ReadFileOSValue(XmlNode xmlNode, out OperatingSystem os)
        {
            os = OperatingSystem.Unknown;
            if (xmlNode == null)
            {
                return false;
            }
            if (!int.TryParse(xmlNode.InnerText?.Trim(), out int tempValue))
            {
                return false;
            }
            // As with FileType, an undefined number is left in os even though false is returned.
            os = (OperatingSystem)tempValue;

            return Enum.IsDefined(typeof(OperatingSystem), os);
        }

        /// <summary>
        /// Attempts to convert a string to a RebootType.  If the string does not represent a 
        /// RebootType, it outputs the None RebootType.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="rebootType">Output RebootType value (default None).</param>
        /// <returns>True if XmlNode was an assigned RebootType value, otherwise false.</returns>
        public bool ReadRebootTypeValue(XmlNode xmlNode, out ManifestTypes.RebootType rebootType)
        {
            rebootType = ManifestTypes.RebootType.None;
            if (xmlNode != null)
            {
                foreach (ManifestTypes.RebootType type in Enum.GetValues(typeof(ManifestTypes.RebootType)))
                {
                    // Exact, case-sensitive name match, the same text RebootType.ToString()
                    // produces when ManifestController writes it.
                    if (type.ToString() == xmlNode.InnerText?.Trim())
                    {
                        rebootType = type;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a DetectionType.  If the string does not represent a 
        /// DetectionType, it outputs the Default DetectionType.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="detectionType">Output DetectionType value (default Default).</param>
        /// <returns>True if XmlNode was an assigned DetectionType value, otherwise false.</returns>
        public bool ReadDetectionTypeValue(XmlNode xmlNode, out ManifestTypes.DetectionType detectionType)
        {
            detectionType = ManifestTypes.DetectionType.Default;
            if (xmlNode != null)
            {
                foreach (ManifestTypes.DetectionType type in Enum.GetValues(typeof(ManifestTypes.DetectionType)))
                {
                    // Exact, case-sensitive name match against the text DetectionType.ToString()
                    // writes.
                    if (type.ToString() == xmlNode.InnerText?.Trim())
                    {
                        detectionType = type;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a ComponentType.  If the string does not represent a 
        /// ComponentType, it outputs Unknown ComponentType.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="componentType">Output ComponentType value (default Unknown).</param>
        /// <returns>True if XmlNode was an assigned ComponentType value, otherwise false.</returns>
        public bool ReadComponentTypeValue(XmlNode xmlNode, out ManifestTypes.ComponentType componentType)
        {
            componentType = ManifestTypes.ComponentType.Unknown;
            if (xmlNode != null)
            {
                foreach (ManifestTypes.ComponentType type in Enum.GetValues(typeof(ManifestTypes.ComponentType)))
                {
                    // Exact, case-sensitive name match, so numeric text never selects a
                    // ComponentType.
                    if (type.ToString() == xmlNode.InnerText?.Trim())
                    {
                        componentType = type;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to read an attribute from an XML node and convert it to a nullable date/time.
        /// </summary>
        /// <param name="xmlNode">Node to read.</param>
        /// <param name="attributeName">Name of attribute to read.</param>
        /// <param name="value">Output date/time value.</param>
        /// <returns>True if node has an attribute that was a date/time value, otherwise false.</returns>
        public bool ReadDateTimeAttribute(XmlNode xmlNode, string attributeName, out DateTime? value)
        {
            value = null;
            // The ?. chain stops at a missing attribute, so absence is handled the same way as a
            // blank value.
            if (!String.IsNullOrWhiteSpace(xmlNode?.Attributes?[attributeName]?.Value.Trim()))
            {
                try
                {
                    // RoundtripKind keeps the kind stated in the text. A trailing Z gives Utc, an
                    // offset gives Local, and neither gives Unspecified. The null provider means
                    // the current culture is used.
                    value = DateTime.Parse(xmlNode.Attributes[attributeName].Value.Trim(), null, DateTimeStyles.RoundtripKind);
                    return true;
                }
                catch
                {
                    // Continue
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to read a string attribute from an XML node.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="attributeName">Name of string attribute to read.</param>
        /// <param name="value">Output attribute string value.</param>
        /// <param name="defaultValue">Default value if not found.</param>
        /// <returns>True if XmlNode has an attribute that was a string value, otherwise false.</returns>
        public bool ReadStringAttribute(XmlNode xmlNode, string attributeName, out string value, string defaultValue = null)
        {
            // defaultValue is also what comes back when the attribute is present but blank.
            value = defaultValue;
            if (!String.IsNullOrWhiteSpace(xmlNode?.Attributes?[attributeName]?.Value.Trim()))
            {
                value = xmlNode.Attributes[attributeName].Value.Trim();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attempts to read an attribute from an XML node and convert it to an integer.
        /// </summary>
        /// <param name="xmlNode">Node to read.</param>
        /// <param name="attributeName">Name of attribute to read.</param>
        /// <param name="value">Output integer value.</param>
        /// <param name="defaultValue">Default value if not found.</param>
        /// <returns>True if node has an attribute that was an integer value, otherwise false.</returns>
        public bool ReadIntAttribute(XmlNode xmlNode, string attributeName, out int value, int defaultValue = 0)
        {
            value = defaultValue;
            if (xmlNode != null)
            {
                // A missing attribute gives null text, which TryParse rejects, leaving
                // defaultValue.
                if (Int32.TryParse(xmlNode?.Attributes?[attributeName]?.Value.Trim(), out Int32 tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attempts to convert a string to a boolean.  If the string does not represent a boolean, 
        /// it outputs the default value.
        /// </summary>
        /// <param name="xmlNode">XmlNode to read.</param>
        /// <param name="attributeName">Name of attribute to read.</param>
        /// <param name="value">Output boolean value (default False).</param>
        /// <returns>True if XmlNode attribute was an assigned boolean value, otherwise false.</returns>
        public bool ReadBoolAttribute(XmlNode xmlNode, string attributeName, out bool value)
        {
            value = false;

            if (!String.IsNullOrWhiteSpace(xmlNode?.Attributes?[attributeName]?.Value.Trim()))
            {
                // Only true or false, in any letter case, is accepted.
                if (bool.TryParse(xmlNode.Attributes[attributeName].Value.Trim(), out bool tempValue))
                {
                    value = tempValue;
                    return true;
                }
            }
            return false;
        }

        #endregion //Public Methods - ReadXXXValue

        #region Public Methods - XXXValueAsXmlNode

        /// <summary>
        /// Converts a string to an XmlNode.  If the string is null or whitespace, the node is left empty.
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <param name="preserveWhitespace">Preserve whitespace value if provided (default False).</param>
        /// <returns>An XmlNode holding the value, or an empty XmlNode if there was no value.</returns>
        public XmlNode StringValueAsXmlNode(XmlDocument document, string key, string value, bool preserveWhitespace = false)
        {
            XmlNode valueNode = document.CreateElement(key);

            // With preserveWhitespace, whitespace-only text is written as-is. Otherwise a blank
            // value becomes an empty element. Null always gives an empty element, which
            // ReadStringValue reads back as missing.
            if (!preserveWhitespace && string.IsNullOrWhiteSpace(value))
            {
                value = null;
            }

            if (value != null)
            {
                valueNode.AppendChild(document.CreateTextNode(value));
            }

            return valueNode;
        }

        /// <summary>
        /// Converts an Int to an XmlNode.  If the value is null, the node is left empty.
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <returns>An XmlNode holding the value, or an empty XmlNode if there was no value.</returns>
        public XmlNode IntValueAsXmlNode(XmlDocument document, string key, int? value)
        {
            // A null int? formats as "", so the element is left empty.
            return StringValueAsXmlNode(document, key, value.ToString());
        }

        /// <summary>
        /// Converts a Long to an XmlNode.  If the value is null, the node is left empty.
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <returns>An XmlNode holding the value, or an empty XmlNode if there was no value.</returns>
        public XmlNode LongValueAsXmlNode(XmlDocument document, string key, long? value)
        {
            return StringValueAsXmlNode(document, key, value.ToString());
        }

        /// <summary>
        /// Converts a non-nullable Bool to an XmlNode.
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <returns>An XmlNode holding the value.</returns>
        public XmlNode BoolValueAsXmlNode(XmlDocument document, string key, bool value)
        {
            // bool.ToString gives "True" or "False", and bool.TryParse reads either back
            // regardless of case.
            return StringValueAsXmlNode(document, key, value.ToString());
        }

        /// <summary>
        /// Converts a nullable Bool to an XmlNode.  If the value is null, the node holds "Unknown".
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <returns>An XmlNode holding the value.</returns>
        public XmlNode BoolValueAsXmlNode(XmlDocument document, string key, bool? value)
        {
            // Null is written as "Unknown", which the nullable ReadBoolValue maps back to null.
            return StringValueAsXmlNode(document, key, value?.ToString() ?? "Unknown");
        }

        /// <summary>
        /// Converts a DateTime? to an XmlNode.  If the value is null, the node is left empty.
        /// </summary>
        /// <param name="document">Existing XmlDocument to add nodes.</param>
        /// <param name="key">Value to be used as the key of the node.</param>
        /// <param name="value">Value to be converted to Xml Node.</param>
        /// <returns>An XmlNode holding the value, or an empty XmlNode if there was no value.</returns>
        public XmlNode DateTimeValueAsXmlNode(XmlDocument document, string key, DateTime? value)
        {
            // Save current culture and set to en-US for date format
            CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is switched so ToShortDateString uses en-US month/day order, then
            // restored so callers see no change. Only the date part is written; a time of day is
            // dropped and reads back as midnight.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string dateString = value?.ToShortDateString();
            Thread.CurrentThread.CurrentCulture = originalCulture;

            return StringValueAsXmlNode(document, key, dateString);
        }

        /// <summary>
        /// Adds an attribute to an XmlElement.
        /// </summary>
        /// <param name="document">XmlDocument that the element is a part of.</param>
        /// <param name="element">The element to add the attribute to.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        public void AddAttribute(XmlDocument document, XmlElement element, string name, string value)
        {
            var attribute = document.CreateAttribute(name);
            attribute.Value = value;
            // SetAttributeNode replaces any existing attribute with the same name, so calling this
            // twice keeps the last value.
            element.SetAttributeNode(attribute);
        }
        #endregion //Public Methods - XXXValueAsXmlNode
    }
}
