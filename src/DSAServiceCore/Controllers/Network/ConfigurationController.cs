/*
 * Supplies version details through a replaceable delegate. By default the delegate tries a local
 * version.json from the configured data source directory and otherwise downloads the version JSON
 * from an update URL chosen by build kind. SetGetVersion swaps the delegate, so GetVersion returns
 * whatever the most recently installed function produces.
 */
using System;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.FileSource;
using DSAServiceCore.Interfaces;
using DSAServiceCore.WcfModels;
using DSASharedCore;
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;

namespace DSAServiceCore.Controllers.Network
{
	public class ConfigurationController : IConfiguration
	{

		private readonly ISettingsRead _readOnlySettings;
		private Func<DsaVersionDetails> _getVersion;

		public DsaVersionDetails GetVersion()
		{
			return this._getVersion();
		}

		public void SetGetVersion(Func<DsaVersionDetails> getVersion)
		{
			_getVersion = getVersion;
		}

		public ConfigurationController(ISettingsRead readOnlySettings)
		{
			this._getVersion = this.GetVersion_Download;
			this._readOnlySettings = readOnlySettings;
		}

		private DsaVersionDetails GetVersion_Download()
		{
			// If the DataSource Directory key exists in the registry, try using the (optional) local config files below.
			var dataSourceDirectory = this._readOnlySettings.GetDataSourceDirectory();
			if (dataSourceDirectory != null)
			{
				try
				{
					var configurationController = new ConfigurationFromFile(dataSourceDirectory)
					{
						VersionFilename = "version.json"
					};
					return configurationController.GetVersion();
				}
				catch
				{
					// Any exception will result in downloading the online version.json file.
				}
			}

			var uri = CreateVersionUrl();
			// Blocks on the download task's Result, so a failed download surfaces as an exception
			// here, and parse or validation failures throw from ParseVersionDetails.
			var versionDetails = DsaVersionController.ParseVersionDetails(DsaSharedCore.Download.Download(uri).Result);
			if (versionDetails == null)
			{
				throw new Exception("Failed to parse version JSON");
			}
			return versionDetails;
		}

		private static Uri CreateVersionUrl()
		{
			Uri uri;

			// Dev is tested before beta, so a build that reports both uses the dev URL. Only the
			// dev and beta URLs carry the current UTC tick count as a query string, which makes
			// each of those request URLs distinct.
			if (DSASharedCore.Helpers.Common.IsDevBuild())
			{
				uri = new Uri(string.Format("https://dev.updates.example/dsa/config/version-dev.json?{0}", DateTime.UtcNow.Ticks), UriKind.Absolute);
			}
			else if (DSASharedCore.Helpers.Common.IsBetaBuild())
			{
				uri = new Uri(string.Format("https://updates.example/dsa/config/version-beta.json?{0}", DateTime.UtcNow.Ticks), UriKind.Absolute);
			}
			else
			{
				uri = new Uri("https://updates.example/dsa/config/version.json", UriKind.Absolute);
			}

			return uri;
		}
	}
}
