/// <summary>
/// The bro a profile plays; saved by name in the profile summary.
/// </summary>
public enum BroCharacterType
{
	None,
	Percy,
	Francis
}
