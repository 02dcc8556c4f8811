// Stand-in for the types of the maker's in-app purchase plug-in: the item kinds, the receipt that
// a purchase reply carries, the store's product listing, and the transaction states and product
// record that the game names without the plug-in's namespace.
using System;

namespace Zenmetor.Plugins.AInAppPurchase
{
	[Flags]
	public enum ItemType
	{
		Product = 1,
		Subscription = 2,
	}

	/// <summary>A store order for one product.</summary>
	public class Receipt
	{
		public string SKU { get; private set; }
		public ItemType Type { get; private set; }
		/// <summary>The order as the store records it, a JSON object.</summary>
		public string Data { get; private set; }

		internal Receipt(string sku, ItemType type, string data)
		{
			SKU = sku;
			Type = type;
			Data = data;
		}

		/// <summary>The game has credited the order; the store counts it as delivered.</summary>
		public void Confirm()
		{
			UnityEngine.Debug.Log("AInAppPurchase: order for " + SKU + " delivered");
		}
	}

	public class ReceiptReceivedEventArgs : EventArgs
	{
		public Receipt Receipt { get; private set; }
		/// <summary>Whether the reply answers a query of owned items rather than a purchase request.</summary>
		public bool IsQueried { get; private set; }

		internal ReceiptReceivedEventArgs(Receipt receipt, bool isQueried)
		{
			Receipt = receipt;
			IsQueried = isQueried;
		}
	}

	/// <summary>A product as the store lists it, with its price as shown to the buyer.</summary>
	public class ItemDescription
	{
		public string SKU { get; private set; }
		public string Price { get; private set; }

		internal ItemDescription(string sku, string price)
		{
			SKU = sku;
			Price = price;
		}
	}
}

public interface ICInAppPurchase
{
	public enum TRANSACTION_STATE
	{
		ACTIVE,
		SUCCESS,
		FAILED,
		CANCELLED,
		INTERRUPTED,
	}
}

/// <summary>A product with its price and currency.</summary>
public class CInAppPurchaseProduct
{
	readonly string productIdentifier;
	readonly double price;
	readonly string currencyCode;

	public CInAppPurchaseProduct(string productIdentifier, double price, string currencyCode)
	{
		this.productIdentifier = productIdentifier;
		this.price = price;
		this.currencyCode = currencyCode;
	}

	public string GetProductIdentifier() { return productIdentifier; }
	public double GetPrice() { return price; }
	public string GetCurrencyCode() { return currencyCode; }
}
