/*
 * Maps a manufacturer name to its support and software links by reading an XML resource embedded
 * in the assembly. It returns null for a blank name or when no entry matches.
 */
using System;
using System.Linq;
using System.Xml;
using DSACore.Models;
using DSAUtility;

namespace DSACore.Refactor.Controllers.Computer
{
    /// <summary>
    /// Finds where the owner of an OEM system gets support, from the OemSupport.xml shipped with DSACore.
    /// </summary>
    public class OemSupportController : LoggingBaseClass
    {
        public OemSupport GetManufacturer(string manufacturer)
        {
            TraceMethodStart($"manufacturer: {manufacturer}");
            if (string.IsNullOrWhiteSpace(manufacturer))
            {
                return null;
            }

            // The resource is loaded and parsed anew on every call.
            var document = new XmlDocument();
            using (var stream = GetType().Assembly.GetManifestResourceStream("DSACore.OemSupport.xml"))
            {
                document.Load(stream);
            }

            // The first child element in document order whose Match attribute appears anywhere in
            // the manufacturer string, ignoring case, wins. A shorter entry contained in a longer
            // one therefore shadows it when it comes first.
            var node = document.DocumentElement.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(element => manufacturer.IndexOf(element.GetAttribute("Match"), StringComparison.OrdinalIgnoreCase) >= 0);
            var result = node == null ? null : new OemSupport
            {
                ManufacturerName = node.GetAttribute("Name"),
                SupportLink = node.GetAttribute("SupportLink"),
                SoftwareLink = node.GetAttribute("SoftwareLink"),
            };

            TraceMethodEnd(result?.ManufacturerName ?? "");
            return result;
        }
    }
}
