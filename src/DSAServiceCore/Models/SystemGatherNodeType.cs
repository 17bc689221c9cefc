/*
 * Node kinds for system gathering, two of them based on WMI classes.
 */
namespace DSAServiceCore.Models
{
	public enum SystemGatherNodeType
	{
		Default,
		WmiClassCollapse,
		WmiClassInstances
	}
}
