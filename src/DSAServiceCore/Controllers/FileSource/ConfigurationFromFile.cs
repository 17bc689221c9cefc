/*
 * Reads version details from a JSON file in a given directory and validates them through
 * DsaVersionController.ParseVersionDetails. VersionFilename must be set before GetVersion is
 * called. A missing file raises FileNotFoundException, and parse or validation errors reach the
 * caller.
 */
using System.IO;
using DSAServiceCore.Controllers;
using DSAServiceCore.Interfaces;
using DSAServiceCore.WcfModels;
using DSASharedCore;

namespace DSAServiceCore.Controllers.FileSource
{
    public class ConfigurationFromFile : IConfiguration
	{
		private readonly string _directory;

		public string OperatingSystemsFilename { private get; set; }

		public string VersionFilename { private get; set; }

		public ConfigurationFromFile(string directory)
		{
			this._directory = directory;
		}

		public DsaVersionDetails GetVersion()
		{
			return this.GetVersionFromFile();
		}
		
		private DsaVersionDetails GetVersionFromFile()
		{
			var versionFilePath = Path.Combine(this._directory, this.VersionFilename);

			if (!File.Exists(versionFilePath))
			{
				throw new FileNotFoundException();
			};

			return DsaVersionController.ParseVersionDetails(File.ReadAllText(versionFilePath));
		}
    }
}
