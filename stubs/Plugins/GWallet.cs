// Stand-in for the wallet plug-in (GWallet, GWalletHelper): the player's hard and soft currency
// balances that the game adds to and subtracts from, kept in PlayerPrefs; the device account's
// email, a setting (DEVICE_ACCOUNT_EMAIL, none by default: no account is signed in on this
// machine); no wallet server, so no purchase recommendations and no subscription is activated.
using UnityEngine;

/// <summary>Why currency moves; the game passes its name with each change.</summary>
public enum GWalletTransaction
{
	CREDIT_GC_PURCHASE,
	CREDIT_IN_GAME_AWARD,
	CREDIT_NEW_PLAYER_CURRENCY,
	CREDIT_SC,
	CREDIT_TAPJOY_AWARD,
	DEBIT_IN_APP_PURCHASE,
	DEBIT_SC,
}

/// <summary>A currency pack the wallet server recommends.</summary>
public class GWIAPRecommendation_Unity
{
	public string m_itemName;
	public string m_storeSkuCode;
	public string m_displayUrl;
}

/// <summary>A subscription plan the wallet server recommends.</summary>
public class GWSubscriptionRecommendation_Unity
{
	public string m_planName;
	public string m_storeSkuCode;
}

public static class GWallet
{
	/// <summary>The email of the account signed in on the device, or empty when there is none.</summary>
	public static string GetAccountEmail()
	{
		return PluginSettings.Text("DEVICE_ACCOUNT_EMAIL", string.Empty);
	}

	/// <summary>Sends a subscription order to the wallet server; there is none, so nothing is activated.</summary>
	public static void Subscribe(string orders, string userId)
	{
		Debug.Log("GWallet: no wallet server; subscription not activated for " + userId);
	}
}

public static class GWalletHelper
{
	const string HardBalanceKey = "GWallet.HardBalance";
	const string SoftBalanceKey = "GWallet.SoftBalance";

	public static GWIAPRecommendation_Unity[] iap_recommendations = new GWIAPRecommendation_Unity[0];
	public static GWSubscriptionRecommendation_Unity[] subscription_recommendations = new GWSubscriptionRecommendation_Unity[0];

	public static void Init(GameObject receiver)
	{
		Debug.Log("GWallet: balance " + GetBalance());
	}

	/// <summary>The hard currency held on this device.</summary>
	public static int LocalHardCurrency
	{
		get { return PlayerPrefs.GetInt(HardBalanceKey, 0); }
		set { PlayerPrefs.SetInt(HardBalanceKey, value); }
	}

	/// <summary>The hard currency balance.</summary>
	public static int GetBalance()
	{
		return LocalHardCurrency;
	}

	public static void AddCurrency(int amount, string transaction, string description)
	{
		LocalHardCurrency += amount;
		Debug.Log("GWallet: " + transaction + " +" + amount + " hard (" + description + "), balance " + LocalHardCurrency);
	}

	public static void SubtractCurrency(int amount, string transaction, string description)
	{
		LocalHardCurrency -= amount;
		Debug.Log("GWallet: " + transaction + " -" + amount + " hard (" + description + "), balance " + LocalHardCurrency);
	}

	public static void AddSoftCurrency(int amount, string transaction, string description)
	{
		ChangeSoft(amount);
		Debug.Log("GWallet: " + transaction + " +" + amount + " soft (" + description + "), balance " + PlayerPrefs.GetInt(SoftBalanceKey, 0));
	}

	public static void SubtractSoftCurrency(int amount, string transaction, string description)
	{
		ChangeSoft(-amount);
		Debug.Log("GWallet: " + transaction + " -" + amount + " soft (" + description + "), balance " + PlayerPrefs.GetInt(SoftBalanceKey, 0));
	}

	static void ChangeSoft(int amount)
	{
		PlayerPrefs.SetInt(SoftBalanceKey, PlayerPrefs.GetInt(SoftBalanceKey, 0) + amount);
	}

	/// <summary>Offers come from the wallet server; there is none.</summary>
	public static bool IsIAPRecommendationAvailable()
	{
		return iap_recommendations.Length > 0;
	}

	public static bool IsSubscriptionRecommendationAvailable()
	{
		return subscription_recommendations.Length > 0;
	}

	/// <summary>The wallet's own notice for a place in the game; it is only logged.</summary>
	public static void ShowNotification(string placement)
	{
		Debug.Log("GWallet: notification for " + placement);
	}

	/// <summary>The wallet shows no screen of its own here.</summary>
	public static bool IsGWalletDisplayActive()
	{
		return false;
	}
}
