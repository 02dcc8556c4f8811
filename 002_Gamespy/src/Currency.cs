/*
 * Holds a soft and a hard currency amount in two forms, and both forms override the Soft and Hard
 * properties of GameCurrencyBase. One form keeps plain ints, and the other keeps Encrypted<int>
 * fields that the code assigns from ints and returns as ints. The + and - operators work per
 * component, so (10, 3) - (4, 5) gives (6, -2). Nothing clamps the results, so negative amounts
 * can appear.
 */
using System;

[Serializable]
public class GameCurrency : GameCurrencyBase
{
	public int soft;
	public int hard;
	
	public GameCurrency()
	{
		soft = 0;
		hard = 0;
	}
	
	public GameCurrency(int soft, int hard)
	{
		this.soft = soft;
		this.hard = hard;
	}
	
	public override int Soft
	{
		get
		{
			return soft;
		}
		set
		{
			soft = value;
		}
	}
	public override int Hard
	{
		get
		{
			return hard;
		}
		set
		{
			hard = value;
		}
	}
	
	public static GameCurrency operator -(GameCurrency a, GameCurrency b)
	{
		return new GameCurrency(a.soft - b.soft, a.hard - b.hard);;
	}
	
	/// <summary>
	/// Mixed operands are read through the Soft and Hard properties, and the result takes the type
	/// of the left operand.
	/// </summary>
	public static GameCurrency operator -(GameCurrency a, GameCurrencySecure b)
	{
		return new GameCurrency(a.Soft - b.Soft, a.Hard - b.Hard);;
	}
	
	public static GameCurrency operator +(GameCurrency a, GameCurrency b)
	{
		return new GameCurrency(a.soft + b.soft, a.hard + b.hard);;
	}
	
	public static GameCurrency operator +(GameCurrency a, GameCurrencySecure b)
	{
		return new GameCurrency(a.Soft + b.Soft, a.Hard + b.Hard);;
	}
}
	
[Serializable]
public class GameCurrencySecure : GameCurrencyBase
{
	/// <summary>
	/// The constructors and accessors convert between int and Encrypted&lt;int&gt;, so callers only
	/// ever see ints.
	/// </summary>
	public Zenmetor.RuntimeDataProtection.Encrypted<int> soft;
	public Zenmetor.RuntimeDataProtection.Encrypted<int> hard;
	
	public GameCurrencySecure()
	{
		soft = 0;
		hard = 0;
	}
	
	public GameCurrencySecure(int soft, int hard)
	{
		this.soft = soft;
		this.hard = hard;
	}
	
	public override int Soft
	{
		get
		{
			return soft;
		}
		set
		{
			soft = value;
		}
	}
	public override int Hard
	{
		get
		{
			return hard;
		}
		set
		{
			hard = value;
		}
	}
	
	public static GameCurrencySecure operator -(GameCurrencySecure a, GameCurrencySecure b)
	{
		return new GameCurrencySecure(a.soft - b.soft, a.hard - b.hard);;
	}
	
	public static GameCurrencySecure operator -(GameCurrencySecure a, GameCurrency b)
	{
		return new GameCurrencySecure(a.Soft - b.Soft, a.Hard - b.Hard);;
	}
	
	public static GameCurrencySecure operator +(GameCurrencySecure a, GameCurrencySecure b)
	{
		return new GameCurrencySecure(a.soft + b.soft, a.hard + b.hard);;
	}
	
	public static GameCurrencySecure operator +(GameCurrencySecure a, GameCurrency b)
	{
		return new GameCurrencySecure(a.Soft + b.Soft, a.Hard + b.Hard);;
	}
}
