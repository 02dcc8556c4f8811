// Stand-in for the maker's ads plug-in (AAds) over Tapjoy, PlayHaven, ChartBoost and Amazon ads:
// each call is accepted and logged. Tapjoy's points are only those that a test or the host granted
// (Tapjoy.GrantPoints), zero otherwise; asking for them sends them, as Tapjoy does, to the object
// named in Tapjoy.Init (onTapjoyPointsReceived).
using UnityEngine;

public static class AAds
{
	public static void Init(GameObject receiver)
	{
		Debug.Log("AAds: init");
	}

	public static class Tapjoy
	{
		static string receiverName;
		static int points;

		public static void Init(string receiverObjectName, string bannerSize)
		{
			receiverName = receiverObjectName;
			Debug.Log("Tapjoy: init for " + receiverObjectName + ", banner " + bannerSize);
		}

		/// <summary>For a test or the host: points earned on Tapjoy's side, delivered at the next GetPoints.</summary>
		public static void GrantPoints(int amount)
		{
			points += amount;
		}

		public static void GetPoints()
		{
			Debug.Log("Tapjoy: " + points + " points");
			GameObject receiver = receiverName != null ? GameObject.Find(receiverName) : null;
			if (receiver != null)
				receiver.SendMessage("onTapjoyPointsReceived", points.ToString(), SendMessageOptions.DontRequireReceiver);
		}

		public static void ClearPoints()
		{
			points = 0;
		}

		public static void Launch(bool showCurrency)
		{
			Debug.Log("Tapjoy: offer wall (no offers here)");
		}

		public static void ActionComplete(string actionId)
		{
			Debug.Log("Tapjoy: action complete " + actionId);
		}
	}

	public static class PlayHaven
	{
		public static void Init(string receiverObjectName)
		{
			Debug.Log("PlayHaven: init for " + receiverObjectName);
		}

		public static void Show(string placement)
		{
			Debug.Log("PlayHaven: placement " + placement + " (no content here)");
		}

		public static void ReportResolution(string productId, int quantity, string resolution)
		{
			Debug.Log("PlayHaven: " + productId + " x" + quantity + " " + resolution);
		}
	}

	public static class ChartBoost
	{
		public static void Init()
		{
			Debug.Log("ChartBoost: init");
		}
	}

	public static class Amazon
	{
		public static void Init(string bannerSize)
		{
			Debug.Log("Amazon ads: init, banner " + bannerSize);
		}
	}
}
