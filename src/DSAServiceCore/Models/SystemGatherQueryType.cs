/*
 * Query sources for system gathering: resources, WMI or registry, with Unknown as the default.
 */
namespace DSAServiceCore.Models
{
	public enum SystemGatherQueryType
	{
		Unknown,
		Resources,
		WmiProperties,
		WmiProperty,
		WmiComputerSystem,
		WmiDriverProperty,
		RegistryValue,
		RegistryDotNetFrameworkVersions,
		RegistryDefaultInternetBrowser,
		RegistryInstalledInternetBrowsers
	}
}
