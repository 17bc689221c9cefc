/*
 * Report output formats; only Html exists beside the default Unknown.
 */
namespace DSAServiceCore.Models
{
	public enum SystemReportOutputType
	{
		Unknown,
		Html
	}
}
