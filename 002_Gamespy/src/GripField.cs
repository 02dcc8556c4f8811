using System;

/// <summary>
/// One named, typed value of a GameSpy cloud-storage record, as GripNetwork reads and writes it:
/// the value is in the member that goes with mType.
/// </summary>
public class GripField
{
	public enum GripFieldType
	{
		Int,
		AsciiString,
		DateAndTime,
	}

	public string mName;
	public GripFieldType mType;
	public int? mInt;
	public string mString;
	public DateTime? mDateAndTime;
}
