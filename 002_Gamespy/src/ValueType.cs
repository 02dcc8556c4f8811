/// <summary>
/// What a collectable gives when picked up.
/// </summary>
public enum ValueType
{
	SoftCurrency,
	HardCurrency,
	XP,
	Item
}
