/*
 * Contract for obtaining version details, implemented by the file and network sources.
 */
using System.ServiceModel;
using DSAServiceCore.WcfModels;

namespace DSAServiceCore.Interfaces
{
	public interface IConfiguration
    {
		DsaVersionDetails GetVersion();
	}
}
