using System;

/// <summary>
/// An item and how many of it a bundle gives.
/// </summary>
[Serializable]
public class BundleItem
{
	public string itemId;
	public int quantity;

	public BundleItem()
	{
	}

	public BundleItem(string itemId, int quantity)
	{
		this.itemId = itemId;
		this.quantity = quantity;
	}
}
