/*
 * Holds the fields of a version JSON document and copies them one for one into the
 * DsaVersionDetails contract, with LatestVersion becoming VersionNumber.
 */
using System;
using DSASharedCore.Controllers;

namespace DSAServiceCore.Controllers
{
	internal class DsaVersion
	{
		public Version LatestVersion { get; set; }
		public string DownloadUrl { get; set; }
		public int DownloadSize { get; set; }
		public string DownloadHash { get; set; }
		public DateTime ReleaseDate { get; set; }

		/// <summary>
		/// Builds a new details object on each call, so setting properties on it leaves this
		/// instance unchanged.
		/// </summary>
		public WcfModels.DsaVersionDetails ToDsaVersionDetails()
		{
			var dsaVersionDetails = new WcfModels.DsaVersionDetails()
			{
				VersionNumber = this.LatestVersion,
				DownloadUrl = this.DownloadUrl,
				DownloadSize = this.DownloadSize,
				DownloadHash = this.DownloadHash,
				ReleaseDate = this.ReleaseDate
			};

			return dsaVersionDetails;
		}
	}
}
