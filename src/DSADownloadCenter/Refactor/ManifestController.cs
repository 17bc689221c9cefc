using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DSADownloadCenter.Resources;

namespace DSADownloadCenter.Refactor
{
    public class ManifestController
    {

        /// <summary>
        /// Reads a manifest and collects every message instead of stopping at the first. It returns
        /// null on any error, so warnings alone never reject the manifest.
        /// </summary>
        public Manifest ReadDSAManifestFromXml(XmlNode manifestXmlNode, List<string> messageList)
        {
            XmlController XC = new XmlController();
            Manifest Manifest = new Manifest();

            bool fErrors = false;

            // Processing continues with a null node. Every ?. read below then fails and adds its
            // own message.
            if (manifestXmlNode == null)
            {
                fErrors = true;
                messageList.Add(Errors.RecordIsNull);
            }

            // The four creation attributes are optional. When one is missing or blank, its
            // property keeps its default and no message is added. CreatedDate is parsed with
            // RoundtripKind, which matches the "o" format written by
            // WriteDSAManifestToXmlDocument.
            DateTime? printDateValue;

            //Get the Manifest's creation date & save it in the Manifest object
            if (XC.ReadDateTimeAttribute(manifestXmlNode, "CreatedDate", out printDateValue))
            {
                Manifest.CreatedDate = printDateValue;
            }

            //Get the Manifest's creating user & save it in the Manifest object
            string stringValue;
            if (XC.ReadStringAttribute(manifestXmlNode, "CreatedByUser", out stringValue))
            {
                Manifest.CreatedByUser = stringValue;
            }
            //Get the Manifest's creating tool & save it in the Manifest object
            if (XC.ReadStringAttribute(manifestXmlNode, "CreatedByTool", out stringValue))
            {
                Manifest.CreatedByTool = stringValue;
            }
            //Get the Manifest's creating tool version & save it in the Manifest object
            if (XC.ReadStringAttribute(manifestXmlNode, "CreatedByToolVersion", out stringValue))
            {
                Manifest.CreatedByToolVersion = stringValue;
            }

            //Get recordID value from xml and save it to the Manifest object
            int? intValue;
            // RecordId must be read before anything else that reports, because later messages are
            // prefixed with it. When it is missing, RecordId is null and interpolates as "", so
            // the messages start with ": ".
            if (!XC.ReadIntValue(manifestXmlNode?["RecordId"], out intValue))
            {
                messageList.Add(Warnings.RecordIdWarning);
            }
            Manifest.RecordId = intValue;

            //Check if commandParameters value is null
            if (manifestXmlNode?["CommandParameters"] == null)
            {
                //commandParameters field is null: report this as a warning, but not a failure
                messageList.Add($"{Manifest.RecordId}: {Warnings.CommandParametersWarning}");
            }
            else
            {
                //Get the commandParameters value from xml & save it in the Manifest object
                XC.ReadStringValue(manifestXmlNode["CommandParameters"], out stringValue);
                // A missing element warns, but a present, blank element leaves CommandParameters
                // null without any message.
                Manifest.CommandParameters = stringValue;
            }

            //Get the reboot type and loads it to the Manifest object
            ManifestTypes.RebootType rType;
            // On failure rType stays RebootType.None and is still stored. This is only a warning.
            if (!XC.ReadRebootTypeValue(manifestXmlNode?["Reboot"], out rType))
            {
                messageList.Add($"{Manifest.RecordId}: {Warnings.ManifestRebootTypeWarning}");
            }
            Manifest.Reboot = rType;


            //Grab all the files listed as being excluded, and load the names into the Manifest object
            var tempList = manifestXmlNode?["ExcludedFiles"]?.ChildNodes;
            if (tempList != null)
            {
                //Load the FileName values into the ExcludedFiles list
                foreach (XmlNode xNode in tempList)
                {
                    // Any child not named FileName fails the whole manifest, and that includes XML
                    // comment nodes, whose Name is "#comment".
                    if (xNode.Name != "FileName")
                    {
                        messageList.Add($"{Manifest.RecordId}: {string.Format(Errors.InvalidNodeError, xNode.Name)}");
                        fErrors = true;
                    }
                    else
                    {
                        //Load the Excluded File name: verify it isn't blank
                        string excludedFileName = xNode.InnerText;
                        // A blank file name is skipped with a warning rather than failing the
                        // manifest.
                        if (!string.IsNullOrWhiteSpace(excludedFileName))
                        {
                            Manifest.ExcludedFiles.Add(excludedFileName);
                        }
                        else
                        {
                            messageList.Add($"{Manifest.RecordId}: {Warnings.BlankFileNameWarning}");
                        }
                    }
                }
            }

            // Read the OnlyForIntelSystems field
            if (!XC.ReadBoolValue(manifestXmlNode?["OnlyForIntelSystems"], out bool onlyForIntelVal))
            {
                messageList.Add($"{Manifest.RecordId}: {Warnings.ManifestOnlyForIntelSystemsWarning}");
            }
            // A missing or unparseable value is stored as false. The warning above is the only
            // trace of it.
            Manifest.OnlyForIntelSystems = onlyForIntelVal;

            //Read the individual components & add them to the Manifest if valid
            var tempList2 = manifestXmlNode?["Components"]?.ChildNodes;
            if (tempList2 != null)
            {
                // Ids go only to accepted components, but any rejected child makes the method
                // return null. In a returned manifest each Id therefore equals the child's
                // position, e.g. 0, 1, 2 for three children.
                int i = 0;
                //Load the values into component list
                foreach (XmlNode xNode in tempList2)
                {
                    var component = ReadDSAManifestComponentFromXml(xNode, Manifest.RecordId, messageList);
                    if (component != null)
                    {
                        component.Id = i++;
                        Manifest.Components.Add(component);
                    }
                    else
                    {
                        fErrors = true;
                    }
                }
            }
            // This is also reached when every component was rejected.
            if (Manifest.Components.Count == 0)
            {
                //There must be at least 1 component in the Components list
                messageList.Add($"{Manifest.RecordId}: {Errors.ManifestNoComponentsError}");
                fErrors = true;
            }


            // Return null if there are problems
            if (fErrors)
            {
                return null;
            }
            return Manifest;
        }
        // Print the item to a XmlDocument & return it to the user
        public XmlDocument DSAManifestToXmlDocument(Manifest manifest)
        {
            // Produces a declaration followed by a Manifests root holding a single Manifest
            // element.
            XmlDocument document = new XmlDocument();

            /* XML Declaration:
             * Version is the XML version.
             * encoding indicates the text encoding scheme to be used.
             * standalone is yes when the XML data does not have a DTD defining parameters.
            */
            XmlNode xDeclare = document.CreateXmlDeclaration(manifest.Version, "UTF-8", "yes");
            // The declaration must come before the root element, so it is appended first.
            // CreateXmlDeclaration accepts only "1.0" as the version; any other manifest.Version
            // throws ArgumentException.
            document.AppendChild(xDeclare);

            /* Root node: using element 'Manifests'
             */
            XmlNode xRoot = document.CreateElement("Manifests");
            WriteDSAManifestToXmlDocument(manifest, document, xRoot);

            document.AppendChild(xRoot);

            return document;
        }


        /*----------------------------------------------Read Methods----------------------------------------------*/
        private ManifestComponent ReadDSAManifestComponentFromXml(XmlNode componentXmlNode, int? recordId, List<string> messageList)
        {
            // Reads one Component element and returns null on any error. Errors are a bad Type,
            // wrong child names under HardwareSignatures, and invalid masks. Version, FileDate and
            // the two detection queries are optional and add no message when missing.
            XmlController XC = new XmlController();
            ManifestComponent component = new ManifestComponent();

            // A null node fails here and again at the name check below, which then reports an
            // empty name.
            bool fErrors = (componentXmlNode == null);

            //Check that the xnode is truly a component node
            if (componentXmlNode?.Name != "Component")
            {
                messageList.Add($"{recordId}: {string.Format(Errors.InvalidNodeError, componentXmlNode?.Name)}");
                fErrors = true;
            }
            //Get the type value & add it to the Manifest Component
            if (!XC.ReadComponentTypeValue(componentXmlNode?["Type"], out ManifestTypes.ComponentType cType))
            {
                messageList.Add($"{recordId}: {Errors.ComponentTypeError}");
                fErrors = true;
            }
            // On failure cType is Unknown and is still stored; fErrors already rejects the
            // component.
            component.Type = cType;

            //Get the Manifest component version & add it to the object
            XC.ReadStringValue(componentXmlNode?["Version"], out string stringValue);
            component.Version = stringValue;

            //Get the release Date value & add it to the Manifest component
            XC.ReadDateTimeValue(componentXmlNode?["FileDate"], out DateTime ?dateTimeValue);
            // FileDate is parsed with en-US month/day order, matching the short date that
            // DateTimeValueAsXmlNode writes.
            component.FileDate = dateTimeValue;

            //Get any possible hardware signatures & load them into component
            var tempList2 = componentXmlNode?["HardwareSignatures"]?.ChildNodes;
            if (tempList2 != null)
            {
                //Load the values into component file hardware signatures
                foreach (XmlNode xNode in tempList2)
                {
                    // Any child not named Signature, including comment nodes, fails the component.
                    // A blank Signature only warns.
                    if (xNode.Name != "Signature")
                    {
                        messageList.Add($"{recordId}: {string.Format(Errors.InvalidNodeError, xNode.Name)}");
                        fErrors = true;
                    }
                    else
                    {
                        if (XC.ReadStringValue(xNode, out stringValue))
                        {
                            component.HardwareSignatures.Add(stringValue);
                        }
                        else
                        {
                            messageList.Add($"{recordId}: {Warnings.HardwareSignaturesWarning}");
                        }
                    }
                }
            }

            //Get the supported OS list & load it to the Manifest Component in the object
            var tempList3 = componentXmlNode?["OsOverrides"]?.ChildNodes;
            if (tempList3 != null)
            {
                //Check for the Operating Systems that this component is for...cycle through them until you get to the end
                foreach (XmlNode xNode in tempList3)
                {
                    //Read attribute & add it to the list
                    if (XC.ReadFileOSValue(xNode, out DownloadCenterTypes.OperatingSystem OSVal))
                    {
                        component.OsOverrides.Add(OSVal);
                    }
                    else
                    {
                        // The warning names the element, not its text. An unknown or non-numeric
                        // OS only warns. Element names are not checked, so any child whose text is
                        // an OS number is accepted.
                        messageList.Add($"{recordId}: {string.Format(Warnings.OsOverrideWarning, xNode.Name)}");
                    }
                }
            }

            //Get the versionDetectionType value & add it to the Manifest Component
            if (!XC.ReadDetectionTypeValue(componentXmlNode?["VersionDetectionType"], out ManifestTypes.DetectionType vType))
            {
                //Set default vType value & add a warning message locally
                component.VersionDetectionType = ManifestTypes.DetectionType.Default;
                messageList.Add($"{recordId}: {Warnings.ComponentVersionDetectionTypeWarning}");
            }
            else
            {
                component.VersionDetectionType = vType;
            }

            //Get the VersionDetectionQuery value & add it to the Manifest Component
            XC.ReadStringValue(componentXmlNode?["VersionDetectionQuery"], out stringValue);
            component.VersionDetectionQuery = stringValue;

            //Get the ReleaseDateDetectionType value & add it to the Manifest Component
            if (!XC.ReadDetectionTypeValue(componentXmlNode?["ReleaseDateDetectionType"], out ManifestTypes.DetectionType rdType))
            {
                //Set default rdType value & add a warning message locally
                component.ReleaseDateDetectionType = ManifestTypes.DetectionType.Default;
                messageList.Add($"{recordId}: {Warnings.ComponentReleaseDateDetectionTypeWarning}");
            }
            else
            {
                component.ReleaseDateDetectionType = rdType;
            }

            //Get the ReleaseDateDetectionQuery value & add it to the Manifest Component
            XC.ReadStringValue(componentXmlNode?["ReleaseDateDetectionQuery"], out stringValue);
            component.ReleaseDateDetectionQuery = stringValue;

            // Get the version mask and check if valid
            if (XC.ReadStringValue(componentXmlNode?["VersionDisplayMask"], out stringValue))
            {
                // The mask is stored before it is validated, and an invalid mask fails the
                // component. A missing mask is never checked.
                component.VersionDisplayMask = stringValue;

                MaskController maskController = new MaskController(); //Here for convenience

                if (!maskController.IsValidMask(stringValue))
                {
                    messageList.Add($"{recordId}: {string.Format(Errors.ComponentVersionDisplayMaskError, stringValue)}");
                    fErrors = true;
                }
            }

            // Get the version detection mask and check if valid
            if (XC.ReadStringValue(componentXmlNode?["VersionDetectionMask"], out stringValue))
            {
                component.VersionDetectionMask = stringValue;

                MaskController maskController = new MaskController(); //Here for convenience
                if (maskController.IsValidMask(stringValue) == false)
                {
                    messageList.Add($"{recordId}: {string.Format(Errors.ComponentVersionDetectionMaskError, stringValue)}");
                    fErrors = true;
                }
            }
            //Check the Overwrite4Id value
            if (!XC.ReadBoolValue(componentXmlNode?["Overwrite4Id"], out bool overVal))
            {
                overVal = false;

                //NOTE: this is a warning that does not mark the component as failed
                messageList.Add($"{recordId}: {Warnings.ComponentOverwrite4IdWarning}");
            }
            // A missing value is stored as false alongside the warning above; it is not an error.
            component.Overwrite4Id = overVal;

            // Return null if there are problems
            if (fErrors)
            {
                return null;
            }

            return component;
        }

        /*----------------------------------------------Write Methods----------------------------------------------*/

        //Writes manifest item to the passed XML node
        private void WriteDSAManifestToXmlDocument(Manifest manifest, XmlDocument document, XmlNode parentNode)
        {
            // Writes one Manifest element under parentNode, in the layout that
            // ReadDSAManifestFromXml reads back.
            var XC = new XmlController();

            #region Write the Manifest Record Node

            // A null CreatedDate is written as the current UTC time, so a manifest read without
            // one gains a date when written. The "o" format keeps the DateTimeKind, which
            // ReadDateTimeAttribute restores with RoundtripKind.
            var xManifest = document.CreateElement("Manifest");

            //Write Attributes
            XC.AddAttribute(document, xManifest, "CreatedDate", (manifest.CreatedDate ?? DateTime.UtcNow).ToString("o")); //ISO 8601
            XC.AddAttribute(document, xManifest, "CreatedByUser", manifest.CreatedByUser);
            XC.AddAttribute(document, xManifest, "CreatedByTool", manifest.CreatedByTool);
            XC.AddAttribute(document, xManifest, "CreatedByToolVersion", manifest.CreatedByToolVersion);

            //Print Manifest-specific data
            xManifest.AppendChild(XC.IntValueAsXmlNode(document, "RecordId", manifest.RecordId));
            // A null RecordId above and a blank CommandParameters here are both written as empty
            // elements. When read back, the first warns and the second silently becomes null.
            xManifest.AppendChild(XC.StringValueAsXmlNode(document, "CommandParameters", manifest.CommandParameters));
            // Reboot is written by name, which ReadRebootTypeValue matches exactly.
            xManifest.AppendChild(XC.StringValueAsXmlNode(document, "Reboot", manifest.Reboot.ToString()));

            //Print excluded files
            var excludedFiles = document.CreateElement("ExcludedFiles");
            foreach (var file in manifest.ExcludedFiles)
            {
                excludedFiles.AppendChild(XC.StringValueAsXmlNode(document, "FileName", file));
            }
            xManifest.AppendChild(excludedFiles);

            //Print onlyForIntel field
            xManifest.AppendChild(XC.BoolValueAsXmlNode(document, "OnlyForIntelSystems", manifest.OnlyForIntelSystems));

            //Print components
            var components = document.CreateElement("Components");
            foreach (var component in manifest.Components)
            {
                WriteDSAManifestComponentToXmlDocument(component, document, components);
            }
            // The Components element is written even when empty, but ReadDSAManifestFromXml
            // rejects a manifest with no components.
            xManifest.AppendChild(components);

            // Append all this to the record node
            parentNode.AppendChild(xManifest);

            #endregion
        }

        private void WriteDSAManifestComponentToXmlDocument(ManifestComponent component, XmlDocument document, XmlNode parentNode)
        {
            var XC = new XmlController();

            #region Write Component

            // The reader looks children up by name, so their order here does not matter when
            // reading. FileDate is written as an en-US short date without the time, so a value
            // with a time of day reads back at midnight.
            var xComponent = document.CreateElement("Component");

            //Print type
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "Type", component.Type.ToString()));

            //Print file version
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "Version", component.Version));

            //Print file date
            xComponent.AppendChild(XC.DateTimeValueAsXmlNode(document, "FileDate", component.FileDate));

            //Print hardware signatures
            var hardSigs = document.CreateElement("HardwareSignatures");
            // Signatures are written as given; a blank one becomes an empty element that reads
            // back with a warning.
            foreach (string hSig in component.HardwareSignatures)
            {
                //Print the hardware signature as a string
                hardSigs.AppendChild(XC.StringValueAsXmlNode(document, "Signature", hSig));
            }
            xComponent.AppendChild(hardSigs);

            //Print OS overrides
            var osOverrides = document.CreateElement("OsOverrides");
            // Each OS is written as its numeric value, which ReadFileOSValue parses back as an
            // int.
            foreach (var fileOS in component.OsOverrides)
            {
                //Print the OS file value as an int
                osOverrides.AppendChild(XC.IntValueAsXmlNode(document, "OsOverride", (int)fileOS));
            }

            // Unlike the other lists, OsOverrides is left out when empty. The reader treats a
            // missing element as no overrides.
            if (osOverrides.HasChildNodes)
            {
                xComponent.AppendChild(osOverrides);
            }

            //Print the Detection Types and queries.
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "VersionDetectionType", component.VersionDetectionType.ToString()));
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "VersionDetectionQuery", component.VersionDetectionQuery));
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "ReleaseDateDetectionType", component.ReleaseDateDetectionType.ToString()));
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "ReleaseDateDetectionQuery", component.ReleaseDateDetectionQuery));


            //Print Version Display Mask
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "VersionDisplayMask", component.VersionDisplayMask));
            //Print Version Detection Mask
            xComponent.AppendChild(XC.StringValueAsXmlNode(document, "VersionDetectionMask", component.VersionDetectionMask));

            //Print Overwrite4Id value
            xComponent.AppendChild(XC.BoolValueAsXmlNode(document, "Overwrite4Id", component.Overwrite4Id));

            // Append to root node
            parentNode.AppendChild(xComponent);

            #endregion
        }
    }
}
