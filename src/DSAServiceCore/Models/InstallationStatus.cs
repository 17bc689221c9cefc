/*
 * Installation outcomes and in-progress stages, with Success as the default value.
 */
namespace DSAServiceCore.Models
{
	public enum InstallationStatus
	{
		Success,
		Failed,
		AwaitingReboot,
		Canceled,
		Unstarted,
		Installing,
		ImmediateReboot,
		CheckingYourSystem
	}
}
