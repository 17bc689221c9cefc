/*
 * Turns a record XML node and its Files children into a DownloadCenterRecord, appending to a
 * shared message list. Required fields make the record null when they fail. Details,
 * ExtendedDetails, and each file's MD5, Size, LanguageCode and OS ids only add warnings. Files are
 * read by the private file reader; one bad file invalidates the whole record, and a record with no
 * usable files is rejected. Operating systems listed by more than one file are reported, but the
 * record is not rejected for that.
 */
#region using
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DSAUtility;
#endregion

namespace DSADownloadCenter
{
    public class DownloadCenterRecordController
    {
        public DownloadCenterRecord ReadDownloadCenterRecordFromXml(XmlNode recordXmlNode, List<string> messageList)
        {
            var xmlController = new XmlController();
            var record = new DownloadCenterRecord();
            var downloadRecordValid = true;

            // A null node is flagged here, and the reads below still run with null lookups, so
            // messages for all fields are gathered.
            if (recordXmlNode == null)
            {
                downloadRecordValid = false;
                messageList.Add(Resources.Errors.RecordIsNull);
            }

            /* Read DownloadCenterRecord Attributes */
            if (!xmlController.ReadIntValue(recordXmlNode?["RecordId"], out record.RecordId))
            {
                messageList.Add($"{Resources.Errors.RecordIdError}: {recordXmlNode}");
                downloadRecordValid = false;
            }

            if (!xmlController.ReadStringValue(recordXmlNode?["Name"], out record.Name))
            {
                messageList.Add(Resources.Errors.RecordNameError);
                downloadRecordValid = false;
            }

            if (!xmlController.ReadStringValue(recordXmlNode?["Version"], out record.Version))
            {
                messageList.Add(Resources.Errors.RecordVersionError);
                downloadRecordValid = false;
            }

            if (!xmlController.ReadDateTimeValue(recordXmlNode?["ReleaseDate"], out record.ReleaseDate))
            {
                messageList.Add(Resources.Errors.RecordReleaseDateError);
                downloadRecordValid = false;
            }

            if (!xmlController.ReadDateTimeValue(recordXmlNode?["FileDate"], out record.FileDate))
            {
                messageList.Add(Resources.Errors.RecordFileDateError);
                downloadRecordValid = false;
            }

            // Details and ExtendedDetails are optional: a failed read adds a warning but leaves
            // the record valid.
            if (!xmlController.ReadStringValue(recordXmlNode?["Details"], out record.Details))
            {
                messageList.Add(Resources.Warnings.RecordDetailsWarning);
            }

            if (!xmlController.ReadStringValue(recordXmlNode?["ExtendedDetails"], out record.ExtendedDetails))
            {
                messageList.Add(Resources.Warnings.RecordExtendedDetailsWarning);
            }

            /* Read DownloadCenterFile Attributes */
            var osDictionary = new Dictionary<DownloadCenterTypes.OperatingSystem, List<string>>();
            var filesXmlNodeList = recordXmlNode?["Files"]?.ChildNodes;
            if (filesXmlNodeList != null)
            {
                foreach (XmlNode fileDataXmlNode in filesXmlNodeList)
                {
                    var file = ReadDownloadCenterFileFromXml(fileDataXmlNode, messageList);
                    if (file != null)
                    {
                        record.Files.Add(file);
                        foreach (var os in file.OSes)
                        {
                            if (osDictionary.ContainsKey(os))
                            {
                                osDictionary[os].Add(file.Name);
                            }
                            else
                            {
                                osDictionary.Add(os, new List<string>() { file.Name });
                            }
                        }
                    }
                    else
                    {
                        // A file failing its required fields invalidates the whole record; reading
                        // continues so later files still report their messages.
                        downloadRecordValid = false;
                    }
                }
            }
            // Files holds only files that parsed, so a missing or empty Files element, or one made
            // only of bad files, is rejected here.
            if (record.Files.Count == 0)
            {
                messageList.Add(Resources.Errors.RecordNoFilesError);
                downloadRecordValid = false;
            }
            else if (osDictionary.Any(p => p.Value.Count > 1))
            {
                // Overlap is informational only: e.g. two files listing the same OS add one line
                // with the OS description and both file names, and the record stays valid.
                messageList.AddRange(osDictionary.Where(p => p.Value.Count > 1).Select(keyValuePair => $"{keyValuePair.Key.Description()} applies to {keyValuePair.Value.FlattenList()}."));
            }
            return downloadRecordValid ? record : null;
        }

        /// <summary>
        /// Reads one file node. Name, TypeId and Url are required; MD5, Size and LanguageCode only
        /// add warnings. A null node starts out invalid.
        /// </summary>
        private DownloadCenterFile ReadDownloadCenterFileFromXml(XmlNode fileXmlNode, List<string> messageList)
        {
            var xmlController = new XmlController();
            var file = new DownloadCenterFile();
            var downloadFileValid = fileXmlNode == null ? false : true;

            if (!xmlController.ReadStringValue(fileXmlNode?["Name"], out file.Name))
            {
                messageList.Add(Resources.Errors.FileNameError);
                downloadFileValid = false;
            }

            if (!xmlController.ReadFileTypeValue(fileXmlNode?["TypeId"], out file.FileType))
            {
                messageList.Add(Resources.Errors.FileTypeError);
                downloadFileValid = false;
            }

            if (!xmlController.ReadStringValue(fileXmlNode?["Url"], out file.Url))
            {
                messageList.Add(Resources.Errors.FileUrlError);
                downloadFileValid = false;
            }

            if (!xmlController.ReadStringValue(fileXmlNode?["MD5"], out file.Hash))
            {
                messageList.Add(Resources.Warnings.FileHashWarning);
                //Log a warning, but don't return false.
            }

            if (!xmlController.ReadLongValue(fileXmlNode?["Size"], out file.Size))
            {
                messageList.Add(Resources.Warnings.FileSizeWarning);
                //Log a warning, but don't return false.
            }

            if (!xmlController.ReadLanguageCodeValue(fileXmlNode?["LanguageCode"], out file.LanguageCode))
            {
                messageList.Add(Resources.Warnings.FileLanguageCodeWarning);
                //Log a warning, but don't return false.
            }

            /* Read OSes */
            var osEnumsXNodeList = fileXmlNode?["OSes"]?.ChildNodes;
            if (osEnumsXNodeList != null)
            {
                // OS ids are read one child at a time; an unreadable id is warned about with its
                // raw text and dropped. A file can therefore keep fewer OSes, or none, and still
                // be valid.
                foreach (XmlNode xmlNode in osEnumsXNodeList)
                {
                    DownloadCenterTypes.OperatingSystem os;
                    if (xmlController.ReadFileOSValue(xmlNode, out os))
                    {
                        file.OSes.Add(os);
                    }
                    else
                    {
                        messageList.Add(string.Format(Resources.Warnings.FileOsIdWarning, xmlNode.InnerText));
                    }
                }
            }

            return downloadFileValid ? file : null;
        }
    }
}
