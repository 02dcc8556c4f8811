using UnityEngine;

/// <summary>
/// A store product (currency pack, subscription, beginners pack): itemId is the store id and
/// BuyPrice the currency it gives.
/// </summary>
[AddComponentMenu("Scripts/ItemData/ItemDataIAP")]
public class ItemDataIAP : ItemData
{
	/// <summary>
	/// What the product costs the player in money, in cents.
	/// </summary>
	public int itemIAPValue;

	/// <summary>
	/// The store key of the product; products without one are left out of the store query.
	/// </summary>
	public string itemIAPKey;

	/// <summary>
	/// Localisation key of the bonus text shown on the bank tile.
	/// </summary>
	public string localizedIAPBonusText;
}
