using System.Collections.Generic;

namespace DSADownloadCenter.Refactor
{
	public class DownloadCenterRecord
	{
		// Record from Download Center System
		public int RecordId;

		public string Version;

		public string Language { get; set; }

		public System.DateTime? ReleaseDate;

		// Build date of file
		public System.DateTime? FileDate;

		// Optional Record Details
		public string Details;

		// Optional - Typically release notes
		public string ExtendedDetails;

		// Product Record Name
		public string Name;

		/// <summary>
		/// Null until assigned, so check before use.
		/// </summary>
		public Manifest Manifest { get; set; } = null;

		/// <summary>
		/// Starts empty, so files can be added without a null check.
		/// </summary>
		public List<DownloadCenterFile> Files { get; set; } = new List<DownloadCenterFile>();
	}
}
