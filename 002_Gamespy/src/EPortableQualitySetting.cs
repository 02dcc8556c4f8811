/// <summary>
/// Five quality levels from None to VeryHigh; Count, valued 5, equals the number of entries before
/// it.
/// </summary>
public enum EPortableQualitySetting
{
	None,
	Low,
	Medium,
	High,
	VeryHigh,
	Count
};
