/*
 * Turns a download center record XML node into a DownloadCenterRecord with its files, putting
 * errors and warnings into a caller-supplied message list instead of throwing.
 * ReadDownloadCenterRecordFromXml reads the record's own fields, then calls
 * ReadDownloadCenterFileFromXml for each child of the Files element. If a required field fails, an
 * error is added and null is returned; if an optional field fails, only a warning is added. Every
 * field is tried even after a failure, so one call reports all problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DSADownloadCenter.Resources;
using DSAUtility;
using static DSADownloadCenter.DownloadCenterTypes;
using Errors = DSADownloadCenter.Resources.Errors;
using Warnings = DSADownloadCenter.Resources.Warnings;
using OperatingSystem = DSADownloadCenter.DownloadCenterTypes.OperatingSystem;

namespace DSADownloadCenter.Refactor
{
	public class DownloadCenterRecordController
	{
		public DownloadCenterRecord ReadDownloadCenterRecordFromXml(XmlNode recordXmlNode, List<string> messageList)
		{

			XmlController xmlController = new XmlController();
			DownloadCenterRecord record = new DownloadCenterRecord();
			bool recordIsBad = false;
			// A null node does not return early; each null-conditional read below then fails too,
			// so the required-field errors are added as well.
			if (recordXmlNode == null)
			{
				recordIsBad = true;
				messageList.Add(Errors.RecordIsNull);
			}

			// The out targets are the record's public fields, so values read before a failure stay
			// set, but the whole record is dropped if any required field failed.
			if (!xmlController.ReadIntValue(recordXmlNode?["RecordId"], out record.RecordId))
			{
				messageList.Add($"{Errors.RecordIdError}: {recordXmlNode}");
				recordIsBad = true;
			}

			if (!xmlController.ReadStringValue(recordXmlNode?["Name"], out record.Name))
			{
				messageList.Add(Errors.RecordNameError);
				recordIsBad = true;
			}

			if (!xmlController.ReadStringValue(recordXmlNode?["Version"], out record.Version))
			{
				messageList.Add(Errors.RecordVersionError);
				recordIsBad = true;
			}

			if (!xmlController.ReadDateTimeValue(recordXmlNode?["ReleaseDate"], out record.ReleaseDate))
			{
				messageList.Add(Errors.RecordReleaseDateError);
				recordIsBad = true;
			}

			if (!xmlController.ReadDateTimeValue(recordXmlNode?["FileDate"], out record.FileDate))
			{
				messageList.Add(Errors.RecordFileDateError);
				recordIsBad = true;
			}

			// Details and ExtendedDetails are optional: a failed read only warns and leaves
			// recordIsBad unchanged.
			if (!xmlController.ReadStringValue(recordXmlNode?["Details"], out record.Details))
			{
				messageList.Add(Warnings.RecordDetailsWarning);
			}

			if (!xmlController.ReadStringValue(recordXmlNode?["ExtendedDetails"], out record.ExtendedDetails))
			{
				messageList.Add(Warnings.RecordExtendedDetailsWarning);
			}

			// See if any File OSes share the same DownloadCenterTypes.OperatingSystem, which is not allowed
			Dictionary<OperatingSystem, List<string>> operatingSystemErrorDictionary = new Dictionary<OperatingSystem, List<string>>();

			// Every child of Files is read as a file. A file that fails to read makes the whole
			// record bad, but the other files are still read so their messages get reported.
			XmlNodeList filesList = recordXmlNode?["Files"]?.ChildNodes;
			if (filesList != null)
				foreach (XmlNode fileXmlNode in filesList)
				{
					DownloadCenterFile file = ReadDownloadCenterFileFromXml(fileXmlNode, messageList);
					if (file != null)
					{
						record.Files.Add(file);
						foreach (OperatingSystem os in file.OSes)
						{
							if (operatingSystemErrorDictionary.ContainsKey(os))
							{
								operatingSystemErrorDictionary[os].Add(file.Name);
							}
							else
							{
								operatingSystemErrorDictionary.Add(os, new List<string> {file.Name});
							}
						}
					}
					else
					{
						recordIsBad = true;
					}
				}

			// No files is an error even when Files exists but every child failed to read.
			if (record.Files.Count == 0)
			{
				messageList.Add(Errors.RecordNoFilesError);
				recordIsBad = true;
			}
			else
			{
				// One message is added per operating system claimed by more than one file, e.g.
				// two files listing the same OS give "<description> applies to <both names>.";
				// recordIsBad is not set here, so the record is still returned.
				if (operatingSystemErrorDictionary.Any(p => p.Value.Count > 1))
				{
					messageList.AddRange(operatingSystemErrorDictionary.Where(p => p.Value.Count > 1)
																	   .Select(keyValuePair => keyValuePair.Key.Description() + " applies to " + keyValuePair.Value.FlattenList() + "."));
				}
			}

			if (!recordIsBad)
			{
				return record;
			}

			return null;

		}

		private DownloadCenterFile ReadDownloadCenterFileFromXml(XmlNode fileXmlNode, List<string> messageList)
		{
			XmlController xmlController = new XmlController();
			DownloadCenterFile file = new DownloadCenterFile();
			// A null node marks the file bad at once, while the reads below still run and add
			// their errors.
			bool fileIsBad = fileXmlNode == null;

			if (!xmlController.ReadStringValue(fileXmlNode?["Name"], out file.Name))
			{
				messageList.Add(Errors.FileNameError);
				fileIsBad = true;
			}

			if (!xmlController.ReadFileTypeValue(fileXmlNode?["TypeId"], out file.FileType))
			{
				messageList.Add(Errors.FileTypeError);
				fileIsBad = true;
			}

			if (!xmlController.ReadStringValue(fileXmlNode?["Url"], out file.Url))
			{
				messageList.Add(Errors.FileUrlError);
				fileIsBad = true;
			}

			// MD5, Size and LanguageCode are optional, so a failed read only warns.
			if (!xmlController.ReadStringValue(fileXmlNode?["MD5"], out file.Hash))
			{
				messageList.Add(Warnings.FileHashWarning);
			}

			if (!xmlController.ReadLongValue(fileXmlNode?["Size"], out file.Size))
			{
				messageList.Add(Warnings.FileSizeWarning);
			}

			if (!xmlController.ReadLanguageCodeValue(fileXmlNode?["LanguageCode"], out file.LanguageCode))
			{
				messageList.Add(Warnings.FileLanguageCodeWarning);
			}

			// OS entries that fail to read are warned about with their inner text and skipped; a
			// file with no valid OSes is still returned and adds nothing to the duplicate check.
			XmlNodeList osXmlNodeList = fileXmlNode?["OSes"]?.ChildNodes;
			if (osXmlNodeList != null)
			{
				foreach (XmlNode osXmlNode in osXmlNodeList)
				{
					if (xmlController.ReadFileOSValue(osXmlNode, out OperatingSystem operatingSystem))
					{
						file.OSes.Add(operatingSystem);
					}
					else
					{
						messageList.Add(string.Format(Warnings.FileOsIdWarning, osXmlNode.InnerText));
					}
				}
			}

			if (!fileIsBad)
			{
				return file;
			}

			return null;
		}
	}
}
