/*
 * Converts a manifest between XML and in-memory Manifest and ManifestComponent objects, in both
 * directions. Reading walks the manifest node's attributes and child elements through
 * XmlController helpers and hands each child of Components to the component reader. Problems are
 * collected as strings in the caller's list. Warnings leave a field at its default, while errors
 * make the reader return null, but only after it has scanned the rest so that every problem is
 * reported. Writing builds a document with a declaration and a Manifests root, appends one
 * Manifest element, and adds one Component element per component under its Components child. No
 * state is kept between calls, and each method creates its own XmlController.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using static DSADownloadCenter.DownloadCenterTypes;
using OperatingSystem = DSADownloadCenter.DownloadCenterTypes.OperatingSystem;

namespace DSADownloadCenter
{
    /// <summary>
    /// Controller for managing tasks related to DSA Manifest objects.
    /// </summary>
    public class ManifestController
    {
        #region Public Methods

        /// <summary>
        /// Reads the Manifest XML and converts it to a Manifest object.
        /// </summary>
        /// <param name="manifestXmlNode">Manifest content as an XMLNode.</param>
        /// <param name="messageList">List of status messages of errors and warnings.</param>
        /// <returns>Manifest</returns>
        public Manifest ReadDSAManifestFromXml(XmlNode manifestXmlNode, List<String> messageList)
        {
            XmlController xmlController = new XmlController();
            Manifest manifest = new Manifest();
            // Set by any error-level problem and checked only at the end, so reading continues
            // past errors and the list gathers every message in one pass.
            bool errorFound = false;

            // A null node does not stop the method: every later ?. lookup yields null, so the
            // warnings for each required node and the no-components error are also added before
            // null is returned.
            if (manifestXmlNode == null)
            {
                errorFound = true;
                messageList.Add(Resources.Errors.RecordIsNull);
            }

            // Parsed with RoundtripKind, so the "o" value written by WriteDSAManifestToXmlDocument
            // comes back with its DateTimeKind; a missing, blank or unparseable attribute leaves
            // the property as the new Manifest holds it.
            if (xmlController.ReadDateTimeAttribute(manifestXmlNode, "CreatedDate", out DateTime? createdDate))
            {
                manifest.CreatedDate = createdDate;
            }

            if (xmlController.ReadStringAttribute(manifestXmlNode, "CreatedByUser", out String createdByUser))
            {
                manifest.CreatedByUser = createdByUser;
            }

            if (xmlController.ReadStringAttribute(manifestXmlNode, "CreatedByTool", out String createByTool))
            {
                manifest.CreatedByTool = createByTool;
            }

            if (xmlController.ReadStringAttribute(manifestXmlNode, "CreatedByToolVersion", out String createByToolVersion))
            {
                manifest.CreatedByToolVersion = createByToolVersion;
            }

            // Required RecordId Node
            if (!xmlController.ReadIntValue(manifestXmlNode?["RecordId"], out int? recordId))
            {
                // A missing or non-integer RecordId is only a warning and leaves it null; every
                // later message is then prefixed with an empty id, giving text such as ":
                // <warning>".
                messageList.Add(Resources.Warnings.RecordIdWarning);
            }
            manifest.RecordId = recordId;   // Continue using blank value for RecordId

            //Required CommandParameters Node
            if (manifestXmlNode?["CommandParameters"] == null)
            {
                // Only an absent element is reported; a present but blank one stores null without
                // a message, because the ReadStringValue result is ignored.
                messageList.Add($"{manifest.RecordId}: {Resources.Warnings.CommandParametersWarning}");
            }
            else
            {
                xmlController.ReadStringValue(manifestXmlNode["CommandParameters"], out String commandLineParameters);
                manifest.CommandParameters = commandLineParameters;
            }

            //Required Reboot Node
            if (!xmlController.ReadRebootTypeValue(manifestXmlNode?["Reboot"], out ManifestTypes.RebootType reboot))
            {
                messageList.Add($"{manifest.RecordId}: {Resources.Warnings.ManifestRebootTypeWarning}");
            }
            manifest.Reboot = reboot;   // Continue using default value for Reboot

            // Optional ExcludedFiles Node
            XmlNodeList excludedFilesList = manifestXmlNode?["ExcludedFiles"]?.ChildNodes;
            // ExcludedFiles is optional, so its absence adds no message.
            if (excludedFilesList != null)
            {
                foreach (XmlNode fileNameNode in excludedFilesList)
                {
                    // ChildNodes includes comment and text nodes, so an XML comment here (Name
                    // "#comment") also counts as an invalid node and fails the whole manifest.
                    if (fileNameNode.Name != "FileName")
                    {
                        messageList.Add($"{manifest.RecordId}: {String.Format(Resources.Errors.InvalidNodeError, fileNameNode.Name)}");
                        errorFound = true;
                    }
                    else
                    {
                        // InnerText is used untrimmed here, unlike the ReadStringValue calls, so
                        // surrounding spaces stay in the stored file name.
                        String fileName = fileNameNode.InnerText;
                        if (!String.IsNullOrWhiteSpace(fileName))
                        {
                            manifest.ExcludedFiles.Add(fileName);
                        }
                        else
                        {
                            messageList.Add($"{manifest.RecordId}: {Resources.Warnings.BlankFileNameWarning}");
                        }
                    }
                }
            }

            // Required OnlyForIntelSystems Node
            if (!xmlController.ReadBoolValue(manifestXmlNode?["OnlyForIntelSystems"], out bool onlyForIntelSystems))
            {
                // bool.TryParse accepts "true" or "False" in any letter case; anything else, or a
                // missing element, gives this warning and leaves false.
                messageList.Add($"{manifest.RecordId}: {Resources.Warnings.ManifestOnlyForIntelSystemsWarning}");
            }
            manifest.OnlyForIntelSystems = onlyForIntelSystems; // Continue using default value for OnlyForIntelSystems

            // Required Components Node.
            XmlNodeList componentNodeList = manifestXmlNode?["Components"]?.ChildNodes;
            if (componentNodeList != null)
            {
                // Incremented only for accepted components. Any rejected component also sets
                // errorFound, so in a manifest that is returned the ids equal the positions 0, 1,
                // 2 in Components.
                Int32 id = 0;
                foreach (XmlNode componentNode in componentNodeList)
                {
                    // Every child node is passed on, including comments, and the component reader
                    // rejects any node not named Component.
                    ManifestComponent component = ReadDSAManifestComponentFromXml(componentNode, manifest.RecordId, messageList);
                    if (component != null)
                    {
                        component.Id = id++;
                        manifest.Components.Add(component);
                    }
                    else
                    {
                        errorFound = true;
                    }
                }
            }
            // Covers a missing Components element, an empty one, and one whose children were all
            // rejected.
            if (manifest.Components.Count == 0)
            {
                messageList.Add($"{manifest.RecordId}: {Resources.Errors.ManifestNoComponentsError}");
                errorFound = true;
            }

            // A null return means at least one error; callers find the reasons in messageList,
            // while warnings alone still return the manifest.
            if (!errorFound)
            {
                return manifest;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a Manifest object to an XML document.
        /// </summary>
        /// <param name="manifest">Manifest to convert to XML document.</param>
        /// <returns>XmlDocument representation of Manifest.</returns>
        public XmlDocument DSAManifestToXmlDocument(Manifest manifest)
        {
            XmlDocument document = new XmlDocument();
            // XmlDocument.CreateXmlDeclaration accepts only "1.0" as the version, so
            // manifest.Version must hold that value here.
            XmlNode declaration = document.CreateXmlDeclaration(manifest.Version, "UTF-8", "yes");
            document.AppendChild(declaration);

            XmlNode first = document.CreateElement("Manifests");
            // The Manifest element is attached to the root before the root joins the document;
            // this works because all nodes were created by the same document.
            WriteDSAManifestToXmlDocument(manifest, document, first);
            document.AppendChild(first);

            return document;
        }

        #endregion //Public Methods

        #region Private Methods

        /// <summary>
        /// Reads the ManifestComponent XML and converts it to a ManifestComponent object.
        /// </summary>
        /// <param name="componentXmlNode">ManifestComponent content as an XMLNode.</param>
        /// <param name="recordId">The RecordId of the manifest that has this component.</param>
        /// <param name="messageList">List of status messages of errors and warnings.</param>
        /// <returns>ManifestComponent</returns>
        private ManifestComponent ReadDSAManifestComponentFromXml(XmlNode componentXmlNode, int? recordId, List<String> messageList)
        {
            XmlController xmlController = new XmlController();
            ManifestComponent component = new ManifestComponent();
            // Starts as an error for a null node; the name check below also fails for null, since
            // null differs from "Component".
            bool errorFound = componentXmlNode == null;

            if (componentXmlNode?.Name != "Component")
            {
                // For a null node the name is null, so the formatted message shows an empty node
                // name.
                messageList.Add($"{recordId}: {String.Format(Resources.Errors.InvalidNodeError, componentXmlNode?.Name)}");
                errorFound = true;
            }

            // Required Type element.
            if (!xmlController.ReadComponentTypeValue(componentXmlNode?["Type"], out ManifestTypes.ComponentType type))
            {
                messageList.Add($"{recordId}: {Resources.Errors.ComponentTypeError}");
                errorFound = true;
            }
            component.Type = type;

            // Required Version element.
            xmlController.ReadStringValue(componentXmlNode?["Version"], out String version);
            component.Version = version;

            // Required FileDate element.
            xmlController.ReadDateTimeValue(componentXmlNode?["FileDate"], out DateTime? fileDate);
            component.FileDate = fileDate;

            // Required HardwareSignatures
            XmlNodeList hardwareSigList = componentXmlNode?["HardwareSignatures"]?.ChildNodes;
            if (hardwareSigList != null)
            {
                foreach (XmlNode hardwareSigNode in hardwareSigList)
                {
                    if (hardwareSigNode.Name != "Signature")
                    {
                        messageList.Add($"{recordId}: {String.Format(Resources.Errors.InvalidNodeError, hardwareSigNode.Name)}");
                        errorFound = true;
                    }
                    else
                    {
                        // A Signature element with blank text is skipped with a warning rather
                        // than failing the component.
                        if (xmlController.ReadStringValue(hardwareSigNode, out string signature))
                        {
                            component.HardwareSignatures.Add(signature);
                        }
                        else
                        {
                            messageList.Add($"{recordId}: {Resources.Warnings.HardwareSignaturesWarning}");
                        }
                    }
                }
            }
            // Signatures are required for every type except BIOS, ME, OtherDownloads, OtherDrivers
            // and RAID. For example, a LAN component with none is an error, while a BIOS component
            // with none passes.
            if (component.HardwareSignatures.Count == 0 &&
                component.Type != ManifestTypes.ComponentType.BIOS &&
                component.Type != ManifestTypes.ComponentType.ME &&
                component.Type != ManifestTypes.ComponentType.OtherDownloads &&
                component.Type != ManifestTypes.ComponentType.OtherDrivers &&
                component.Type != ManifestTypes.ComponentType.RAID)
            {
                messageList.Add($"{recordId}: {Resources.Errors.HardwareSignaturesError}");
                errorFound = true;
            }

            // Optional OsOverrides Node.
            XmlNodeList osOverrideList = componentXmlNode?["OsOverrides"]?.ChildNodes;
            if (osOverrideList != null)
            {
                foreach (XmlNode osOverrideNode in osOverrideList)
                {
                    // Any element name is accepted here; its text must parse as an integer that is
                    // a defined OperatingSystem value, otherwise it is skipped with a warning
                    // naming the node.
                    if (xmlController.ReadFileOSValue(osOverrideNode, out OperatingSystem os))
                    {
                        component.OsOverrides.Add(os);
                    }
                    else
                    {
                        messageList.Add($"{recordId}: {String.Format(Resources.Warnings.OsOverrideWarning, osOverrideNode.Name)}");
                    }
                }
            }

            // Required versionDetectionType element.
            if (!xmlController.ReadDetectionTypeValue(componentXmlNode?["VersionDetectionType"], out ManifestTypes.DetectionType versionDetectionType))
            {
                // Set explicitly to Default, the same value ReadDetectionTypeValue outputs on
                // failure, so a missing or unmatched name is only a warning.
                component.VersionDetectionType = ManifestTypes.DetectionType.Default;
                messageList.Add($"{recordId}: {Resources.Warnings.ComponentVersionDetectionTypeWarning}");
            }
            else
            {
                component.VersionDetectionType = versionDetectionType;
            }

            // Required VersionDetectionQuery element.
            xmlController.ReadStringValue(componentXmlNode?["VersionDetectionQuery"], out string versionDetectionQuery);
            component.VersionDetectionQuery = versionDetectionQuery;

            // Required ReleaseDateDetectionType element.
            if (!xmlController.ReadDetectionTypeValue(componentXmlNode?["ReleaseDateDetectionType"], out ManifestTypes.DetectionType releaseDateDetectionType))
            {
                component.ReleaseDateDetectionType = ManifestTypes.DetectionType.Default;
                messageList.Add($"{recordId}: {Resources.Warnings.ComponentReleaseDateDetectionTypeWarning}");
            }
            else
            {
                component.ReleaseDateDetectionType = releaseDateDetectionType;
            }

            // Required ReleaseDateDetectionQuery element.
            xmlController.ReadStringValue(componentXmlNode?["ReleaseDateDetectionQuery"], out string releaseDateDetectionQuery);
            component.ReleaseDateDetectionQuery = releaseDateDetectionQuery;

            // Version Display Mask.
            if (xmlController.ReadStringValue(componentXmlNode?["VersionDisplayMask"], out String versionDisplayMask) &&
                !new MaskController().IsValidMask(versionDisplayMask))
            {
                messageList.Add($"{recordId}: {String.Format(Resources.Errors.ComponentVersionDisplayMaskError, versionDisplayMask)}");
                errorFound = true;
            }
            // Stored even when invalid, though the component is then discarded because errorFound
            // is set.
            component.VersionDisplayMask = versionDisplayMask;

            // Version Detection Mask.
            if (xmlController.ReadStringValue(componentXmlNode?["VersionDetectionMask"], out String versionDetectionMask) &&
                !new MaskController().IsValidMask(versionDetectionMask))
            {
                messageList.Add($"{recordId}: {String.Format(Resources.Errors.ComponentVersionDetectionMaskError, versionDetectionMask)}");
                errorFound = true;
            }
            component.VersionDetectionMask = versionDetectionMask;

            // Overwrite 4.0 Drivers by Hardware ID
            if (!xmlController.ReadBoolValue(componentXmlNode?["Overwrite4Id"], out bool overwrite4Id))
            {
                // A missing or non-boolean value falls back to false with a warning only.
                component.Overwrite4Id = false;
                messageList.Add($"{recordId}: {Resources.Warnings.ComponentOverwrite4IdWarning}");
            }
            else
            {
                component.Overwrite4Id = overwrite4Id;
            }

            if (!errorFound)
            {
                return component;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a Manifest object to an XML manifest within an XmlDocument using an existing parent node.
        /// </summary>
        /// <param name="manifest">Manifest to convert to XML manifest.</param>
        /// <param name="document">A reference to the document that will hold this node.</param>
        /// <param name="parentNode">A reference to the document parent node that will hold this node.</param>
        private void WriteDSAManifestToXmlDocument(Manifest manifest, XmlDocument document, XmlNode parentNode)
        {
            XmlController xmlController = new XmlController();

            // Kept as XmlElement rather than XmlNode because AddAttribute requires an element.
            XmlElement manifestNode = document.CreateElement("Manifest");

            // A null CreatedDate is replaced by the current UTC time, written in round-trip "o"
            // format so the reader's RoundtripKind parse restores it.
            xmlController.AddAttribute(document, manifestNode, "CreatedDate", (manifest.CreatedDate ?? DateTime.UtcNow).ToString("o"));
            xmlController.AddAttribute(document, manifestNode, "CreatedByUser", manifest.CreatedByUser);
            xmlController.AddAttribute(document, manifestNode, "CreatedByTool", manifest.CreatedByTool);
            xmlController.AddAttribute(document, manifestNode, "CreatedByToolVersion", manifest.CreatedByToolVersion);
            // A null RecordId produces an empty element, which the reader reports as a RecordId
            // warning.
            manifestNode.AppendChild(xmlController.IntValueAsXmlNode(document, "RecordId", manifest.RecordId));
            manifestNode.AppendChild(xmlController.StringValueAsXmlNode(document, "CommandParameters", manifest.CommandParameters));
            // Written as the enum name because ReadRebootTypeValue matches names rather than
            // numbers.
            manifestNode.AppendChild(xmlController.StringValueAsXmlNode(document, "Reboot", manifest.Reboot.ToString()));

            // ExcludedFiles is always written, even when empty, unlike OsOverrides below.
            XmlNode excludedFilesListNode = document.CreateElement("ExcludedFiles");
            foreach (String filename in manifest.ExcludedFiles)
            {
                excludedFilesListNode.AppendChild(xmlController.StringValueAsXmlNode(document, "FileName", filename));
            }
            manifestNode.AppendChild(excludedFilesListNode);

            manifestNode.AppendChild(xmlController.BoolValueAsXmlNode(document, "OnlyForIntelSystems", manifest.OnlyForIntelSystems));

            // Written even with no components, although such a manifest fails the reader's
            // no-components check.
            XmlNode componentListNode = document.CreateElement("Components");
            foreach (ManifestComponent component in manifest.Components)
            {
                WriteDSAManifestComponentToXmlDocument(component, document, componentListNode);
            }
            manifestNode.AppendChild(componentListNode);

            parentNode.AppendChild(manifestNode);
        }

        /// <summary>
        /// Converts a ManifestComponent object to an XML component within an XmlDocument using an existing parent node.
        /// </summary>
        /// <param name="component">ManifestComponent to convert to XML manifest.</param>
        /// <param name="document">A reference to the document that will hold this node.</param>
        /// <param name="parentNode">A reference to the document parent node that will hold this node.</param>
        private void WriteDSAManifestComponentToXmlDocument(ManifestComponent component, XmlDocument document, XmlNode parentNode)
        {
            XmlController xmlController = new XmlController();
            XmlNode componentNode = document.CreateElement("Component");

            // Written as the enum name for ReadComponentTypeValue's name match.
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "Type", component.Type.ToString()));
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "Version", component.Version));
            // A null FileDate gives an empty element, which reads back as null.
            componentNode.AppendChild(xmlController.DateTimeValueAsXmlNode(document, "FileDate", component.FileDate));

            XmlNode hardwareSigListNode = document.CreateElement("HardwareSignatures");
            foreach (String signature in component.HardwareSignatures)
            {
                hardwareSigListNode.AppendChild(xmlController.StringValueAsXmlNode(document, "Signature", signature));
            }
            componentNode.AppendChild(hardwareSigListNode);

            XmlNode osOverridesListNode = document.CreateElement("OsOverrides");
            foreach (OperatingSystem osOverride in component.OsOverrides)
            {
                // Written as the integer value because ReadFileOSValue parses integers and checks
                // Enum.IsDefined.
                osOverridesListNode.AppendChild(xmlController.IntValueAsXmlNode(document, "OsOverride", (Int32)osOverride));
            }
            // Omitted when empty; the reader treats a missing OsOverrides element as no overrides.
            if (osOverridesListNode.HasChildNodes)
            {
                componentNode.AppendChild(osOverridesListNode);
            }

            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "VersionDetectionType", component.VersionDetectionType.ToString()));
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "VersionDetectionQuery", component.VersionDetectionQuery));
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "ReleaseDateDetectionType", component.ReleaseDateDetectionType.ToString()));
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "ReleaseDateDetectionQuery", component.ReleaseDateDetectionQuery));
            // Null or blank masks become empty elements, which the reader treats as absent and
            // does not validate.
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "VersionDisplayMask", component.VersionDisplayMask));
            componentNode.AppendChild(xmlController.StringValueAsXmlNode(document, "VersionDetectionMask", component.VersionDetectionMask));
            // Written as "True" or "False", which bool.TryParse reads back.
            componentNode.AppendChild(xmlController.BoolValueAsXmlNode(document, "Overwrite4Id", component.Overwrite4Id));

            parentNode.AppendChild(componentNode);
        }

        #endregion //Private Methods
    }
}
