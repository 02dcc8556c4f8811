/// <summary>
/// What a price or balance is made of, as GameCurrencyBase.GetType reports it.
/// </summary>
public enum GameCurrencyType
{
	Invalid,
	Zero,
	Soft,
	Hard,
	Mixed,
	Frozen,
	Null
}
