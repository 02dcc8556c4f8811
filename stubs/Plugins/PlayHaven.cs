// Stand-in for the PlayHaven SDK's Unity interface (PlayHavenInterface, PlayHaven): each call is
// accepted and logged; there is no content server, so no placement opens and no callback comes.
using System;
using UnityEngine;

public static class PlayHaven
{
	public enum PurchaseResolution
	{
		COMPLETED,
		CANCELED,
		USER_CANCELED,
		SUCCESSFUL,
		FAILED,
	}
}

public static class PlayHavenInterface
{
	public static event Action<string> OnDismiss;
	public static event Action<string, string> OnError;
	public static event Action<string> OnPurchaseInitiated;

	public static void Init(string token, string secret)
	{
		Debug.Log("PlayHavenInterface: init");
	}

	public static void Destroy()
	{
		Debug.Log("PlayHavenInterface: destroyed");
	}

	public static void StartPublisherContentRequest(string placement, bool showOverlayImmediately)
	{
		Debug.Log("PlayHavenInterface: content request " + placement);
	}

	public static void CancelCurrentContentRequest()
	{
		Debug.Log("PlayHavenInterface: content request cancelled");
	}

	public static void SendIapTrackingRequest(string productId, PlayHaven.PurchaseResolution resolution)
	{
		Debug.Log("PlayHavenInterface: purchase of " + productId + " " + resolution);
	}

	public static void SendVgpResolutionRequest(PlayHaven.PurchaseResolution resolution)
	{
		Debug.Log("PlayHavenInterface: VGP purchase " + resolution);
	}
}
