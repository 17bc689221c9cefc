/*
 * Categories for grouping system report entries, with Unknown as the default.
 */
using System;

namespace DSAServiceCore.Models
{
	public enum SystemReportCategory
	{
		Unknown,
		Computer,
		OperatingSystem,
		Processor,
		Chipset,
		Graphics,
		Audio,
		NetworkingAndIo,
		Memory,
		Storage,
		Other
	}
}
