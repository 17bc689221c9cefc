/*
 * Lists the kinds of software an available item can be.
 */
namespace DSAServiceCore.Models
{
	public enum AvailableSoftwareType
	{
		Driver,
		Software,
		Bios,
		CustomOptaneRst
	}
}
