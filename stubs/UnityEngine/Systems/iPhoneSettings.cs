// Stand-in for UnityEngine.iPhoneSettings, whose reachability follows Application's.
namespace UnityEngine
{
	// Wi-Fi stands for the local network.
	public static class iPhoneSettings
	{
		public static iPhoneNetworkReachability internetReachability
		{
			get
			{
				switch (Application.internetReachability)
				{
					case NetworkReachability.ReachableViaCarrierDataNetwork:
						return iPhoneNetworkReachability.ReachableViaCarrierDataNetwork;
					case NetworkReachability.ReachableViaLocalAreaNetwork:
						return iPhoneNetworkReachability.ReachableViaWiFiNetwork;
					default:
						return iPhoneNetworkReachability.NotReachable;
				}
			}
		}
	}
}
