/*
 * Conversions that can apply to a gathered query value, such as unit scaling, with None as the
 * default.
 */
namespace DSAServiceCore.Models
{
	public enum SystemGatherQueryValueConversionType
	{
		None,
		Culture,
		BytesToGbsRound,
		BytesToGbs,
		KbsToGbs,
		MbsToGbs,
		FixedWidthDate,
		OnOff,
		DeviceAvailability,
		ConfigManagerErrorCode,
		ProcessorArchitecture,
		ProcessorVoltage,
		SystemType,
		ChipsetName,
		IntelBios,
		NucFix,
		Revision,
		ProcessorId
	}
}
