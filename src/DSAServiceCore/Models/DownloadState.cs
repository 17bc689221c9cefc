/*
 * Download lifecycle states; the values 4 and 6 to 8 carry no name.
 */
namespace DSAServiceCore.Models
{
	public enum DownloadState
	{
		Unstarted,
		Failed,
		Queued,
		Downloading,
		Downloaded = 5,
		Cancelled = 9,
		Unavailable = 10,
		Timeout = 11,
		WriteError = 12,
	}
}
