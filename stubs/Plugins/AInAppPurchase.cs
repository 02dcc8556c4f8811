// Stand-in for the maker's in-app purchase plug-in (Zenmetor.Plugins.AInAppPurchase) and the
// platform store behind it. The store lists none of the queried products (it has no prices), and
// answers every purchase request unpaid: the request ends cancelled through PurchaseCancelled, a
// frame later, as the store's reply reaches the receiver object given to Init. Owned items are
// none. Only a test's own call, CompleteNextPurchaseForTest, makes the next request end paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public static class AInAppPurchase
	{
		static readonly Queue<Action> replies = new Queue<Action>();
		static InAppPurchaseReceiver receiver;
		static int paidPurchasesForTest;
		static int orderCount;

		/// <summary>A purchase was paid; the game credits it and confirms the receipt.</summary>
		public static event EventHandler<ReceiptReceivedEventArgs> PurchasePending;
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseFailed;
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseCancelled;

		/// <summary>The store sells subscriptions as well as products.</summary>
		public static bool IsSubscriptionSupported { get { return true; } }

		/// <summary>The store's account on this machine: the user's login name.</summary>
		public static string UserID { get { return Environment.UserName; } }

		/// <summary>Replies reach the game through a component on this object, a frame after the request.</summary>
		public static void Init(GameObject receiverObject)
		{
			replies.Clear();
			receiver = null;
			paidPurchasesForTest = 0;
			if (receiverObject != null)
			{
				receiver = receiverObject.GetComponent<InAppPurchaseReceiver>();
				if (receiver == null)
					receiver = receiverObject.AddComponent<InAppPurchaseReceiver>();
			}
			Debug.Log("AInAppPurchase: store ready");
		}

		public static void Destroy()
		{
			replies.Clear();
			receiver = null;
			Debug.Log("AInAppPurchase: closed");
		}

		/// <summary>The store has no prices for the queried products, so GetItems lists none.</summary>
		public static void QueryStoreItems(IEnumerable<string> skus)
		{
			Debug.Log("AInAppPurchase: store lists 0 of the queried products");
		}

		public static IList<ItemDescription> GetItems()
		{
			return new List<ItemDescription>();
		}

		/// <summary>Nothing was bought and kept on this store, so no owned item is reported.</summary>
		public static void QueryOwnedItems()
		{
			Debug.Log("AInAppPurchase: no owned items");
		}

		public static void RequestPurchase(string sku, ItemType type, string developerPayload = null)
		{
			orderCount++;
			Receipt receipt = new Receipt(sku, type, "{\"orderId\":\"local." + orderCount + "\",\"productId\":\"" + sku + "\"}");
			ReceiptReceivedEventArgs args = new ReceiptReceivedEventArgs(receipt, false);
			if (paidPurchasesForTest > 0)
			{
				paidPurchasesForTest--;
				Debug.Log("AInAppPurchase: " + sku + " paid (completed by a test)");
				Reply(() => Raise(PurchasePending, args));
			}
			else
			{
				Debug.Log("AInAppPurchase: " + sku + " unpaid, purchase cancelled");
				Reply(() => Raise(PurchaseCancelled, args));
			}
		}

		/// <summary>For tests only: the next purchase request ends paid instead of cancelled.</summary>
		public static void CompleteNextPurchaseForTest()
		{
			paidPurchasesForTest++;
		}

		static void Raise(EventHandler<ReceiptReceivedEventArgs> handler, ReceiptReceivedEventArgs args)
		{
			if (handler != null)
				handler(null, args);
		}

		static void Reply(Action reply)
		{
			if (receiver != null)
				replies.Enqueue(reply);
			else
				reply();
		}

		internal static void DeliverReplies()
		{
			while (replies.Count > 0)
				replies.Dequeue()();
		}
	}

	/// <summary>The component on the game's object that the store's replies reach.</summary>
	internal class InAppPurchaseReceiver : MonoBehaviour
	{
		void Update()
		{
			AInAppPurchase.DeliverReplies();
		}
	}
}
