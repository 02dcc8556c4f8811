// Stand-in for the maker's install and event tracking plug-in (Zenmetor.MobileAppTracking): each
// call is accepted and logged.
using UnityEngine;

namespace Zenmetor.MobileAppTracking
{
	public static class MobileAppTracking
	{
		public static void Init(string advertiserId, string appKey)
		{
			Debug.Log("MobileAppTracking: init " + advertiserId);
		}

		public static void TrackAction(string action)
		{
			Debug.Log("MobileAppTracking: " + action);
		}

		public static void TrackAction(string action, string reference, float revenue, string currencyCode)
		{
			Debug.Log("MobileAppTracking: " + action + " " + reference + " " + revenue + " " + currencyCode);
		}
	}
}
