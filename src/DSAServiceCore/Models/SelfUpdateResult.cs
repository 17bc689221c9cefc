/*
 * Possible results of a self-update attempt, including its failure points.
 */
namespace DSAServiceCore.Models
{
	public enum SelfUpdateResult
	{
		Success,
		NoUpdateNeeded,
		FailedToGetServerVersion,
		FailedToDownloadFile,
		FailedToStartInstaller,
		FailedToGetLocalVersion
	}
}
