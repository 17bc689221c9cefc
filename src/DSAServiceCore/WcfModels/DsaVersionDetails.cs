/*
 * Data contract that carries version details across the service boundary; every property is a
 * DataMember, so all five are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace DSAServiceCore.WcfModels
{
	[DataContract]
	public class DsaVersionDetails
	{
		[DataMember]
		public Version VersionNumber { get; set; }
		[DataMember]
		public string DownloadUrl { get; set; }
		[DataMember]
		public int DownloadSize { get; set; }
		[DataMember]
		public string DownloadHash { get; set; }
		[DataMember]
		public DateTime ReleaseDate { get; set; }
	}
}
