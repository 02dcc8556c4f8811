/*
 * Holds a two-part amount, soft and hard, whose storage subclasses supply, with in-place add and
 * subtract, a category, localized text and value comparison. Equality, hashing and the ordering
 * operators all compare both parts, so distinct instances with equal amounts count as equal.
 */
using System;

using UnityEngine;

[System.Serializable]
public abstract class GameCurrencyBase
{
	public abstract int Soft { get; set; }
	public abstract int Hard { get; set; }

	protected GameCurrencyBase()
	{
	}

	public void Add(GameCurrencyBase rhs)
	{
		this.Soft += rhs.Soft;
		this.Hard += rhs.Hard;
	}

	public void Subtract(GameCurrencyBase rhs)
	{
		this.Soft -= rhs.Soft;
		this.Hard -= rhs.Hard;
	}

	/// <summary>
	/// Checks run in order, so soft 0 and hard 0 is Zero before Invalid; soft 5 with hard 3 falls
	/// through to Mixed.
	/// </summary>
	public GameCurrencyType GetType()
	{
		if (this.Soft == 0 && this.Hard == 0) return GameCurrencyType.Zero;
		else if (this.Soft <= 0 && this.Hard <= 0) return GameCurrencyType.Invalid;
		else if (this.Soft == 0 && this.Hard > 0) return GameCurrencyType.Hard;
		else if (this.Soft > 0 && this.Hard == 0) return GameCurrencyType.Soft;
		return GameCurrencyType.Mixed;
	}

	public override string ToString()
	{
		return ToString(this.Soft, this.Hard, true);
	}

	public string ToString(bool includeType)
	{
		return ToString(this.Soft, this.Hard, includeType);
	}

	/// <summary>
	/// Shows one part only: soft when positive, else hard, so soft 5 with hard 3 prints just the
	/// soft amount; with neither positive, a zero part gives the free label and two negatives an
	/// empty string.
	/// </summary>
	public static string ToString(int soft, int hard, bool includeType)
	{
		if (soft > 0)
		{
			if (includeType)
			{
				return string.Format(Localization.instance.Get("Currency_SC"), soft.ToString());
			}
			else
			{
				return soft.ToString();
			}
		}

		if (hard > 0)
		{
			if (includeType)
			{
				return string.Format(Localization.instance.Get("Currency_HC"), hard.ToString());
			}
			else
			{
				return hard.ToString();
			}
        }

		if (soft == 0 || hard == 0)
		{
			return Localization.instance.Get("Currency_Free");
		}
		else
		{
			return string.Empty;
		}
	}

	public override bool Equals(object obj)
	{
		GameCurrencyBase rhs = obj as GameCurrencyBase;
		return rhs != null ? (this == rhs) : false;
	}

	/// <summary>
	/// XOR of both parts keeps equal amounts hashing alike, matching ==.
	/// </summary>
	public override int GetHashCode()
	{
		return Soft ^ Hard;
	}

	/// <summary>
	/// Compares part by part, so a (10, 0) against b (5, 1) is false; a null side also gives false,
	/// so a &gt;= b and a &lt;= b can both be false.
	/// </summary>
	public static bool operator >= (GameCurrencyBase a, GameCurrencyBase b)
	{
		if (((System.Object)a == null) || ((System.Object)b == null))
		{
			return false;
		}
		int soft = a.Soft - b.Soft;
		int hard = a.Hard - b.Hard;
		if (soft < 0 || hard < 0)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	public static bool operator <= (GameCurrencyBase a, GameCurrencyBase b)
	{
		if (((System.Object)a == null) || ((System.Object)b == null))
		{
			return false;
		}
		int soft = b.Soft - a.Soft;
		int hard = b.Hard - a.Hard;
		if (soft < 0 || hard < 0)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	public static bool operator == (GameCurrencyBase a, GameCurrencyBase b)
	{
		if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null))
		{
			return true;
		}

		if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
		{
			return false;
		}

		if (a.Soft == b.Soft && a.Hard == b.Hard)
		{
			return true;
		}

		return false;
	}

	public static bool operator !=(GameCurrencyBase a, GameCurrencyBase b)
	{
		return !(a == b);
	}
}
