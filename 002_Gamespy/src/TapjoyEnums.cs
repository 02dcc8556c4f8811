using System;
using System.ComponentModel;


/// <summary>
/// Tapjoy View Type
/// </summary>
public enum TapjoyViewType
{
		/// <summary>
		/// Values are explicit from zero, so later members take 1 to 3 in declaration order.
		/// </summary>
		OFFERWALL = 0,			// Offerwall
		FULL_SCREEN_AD,			// Full screen ad
		DAILY_REWARD_AD,		// Daily reward ad
		VIDEO_AD				// video ad
}	

/// <summary>
/// Tapjoy Featured App Info
/// </summary>
public struct TapjoyFeaturedAppInfo {
	/// <summary>
	/// Amount and cost come as different types, an int and a string.
	/// </summary>
	public int amount;				// currency of the offer
	public int maxTimesToDisplayThisApp;
	public string cost;				// cost of the offer
	public string storeId;			// Android Market asset ID
	public string name;				// name of the offer
	public string description;		// description of the offer
	public string iconURL;			// icon URL of the offer
	public string redirectURL;		// redirect URL
	public string fullScreenAdURL;	// full screen ad URL
}
/// <summary>
/// Tapjoy Display Ad Size
/// </summary>
public enum TapjoyDisplayAdSize
{
	/// <summary>
	/// The Description text holds the pixel size as width by height, readable through reflection.
	/// </summary>
	[Description("320x50")]
	SIZE_320X50 = 0,
	
	[Description("640x100")]
	SIZE_640X100 = 1,
	
	[Description("768x90")]
	SIZE_768X90 = 2
}
