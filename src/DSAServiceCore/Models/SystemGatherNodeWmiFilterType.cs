/*
 * Filter choices for WMI-based gather nodes: none or logical disks.
 */
namespace DSAServiceCore.Models
{
	public enum SystemGatherNodeWmiFilterType
	{
		None,
		LogicalDisk
	}
}
