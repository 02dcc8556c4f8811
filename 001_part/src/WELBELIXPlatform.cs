/*
 * Static entry points to the native platform layer: an availability check, lookup, creation and
 * registration of social interfaces, and an alert popup. Every returned social-interface pointer
 * is wrapped in a new WELBELIXSocialInterface without a zero check.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXPlatform
{
	private const string m_ExternalFileName = "ngserv";

	public WELBELIXPlatform(){}
	
	public static bool isGameCenterAvailable()	{
		return NGSPlatform_isGameCenterAvailable();
	}
	public static WELBELIXSocialInterface getSocialInterface(int type)	{
        return new WELBELIXSocialInterface(NGSPlatform_getSocialInterface(type));
	}
	/// <summary>
	/// WELBELIXLocalUser.LoadFriendDataFromCache() reads this count at every loop check.
	/// </summary>
	public static int getNumSocialInterfaces()	{
		return NGSPlatform_getNumSocialInterfaces();
	}

	public static WELBELIXSocialInterface createSocialInterface(string typeToken, bool customInterface)	{
        return new WELBELIXSocialInterface(NGSPlatform_createSocialInterface(typeToken, customInterface));
	}

    /// <summary>
    /// Same native call as the two-argument overload, with customInterface set to false.
    /// </summary>
    public static WELBELIXSocialInterface createSocialInterface(string typeToken)	{
        return new WELBELIXSocialInterface(NGSPlatform_createSocialInterface(typeToken, false));
    }
	/// <summary>
	/// Passes the interface's native pointer and returns the native int unchanged.
	/// </summary>
	public static int addSocialInterface(WELBELIXSocialInterface socialInterface)	{
		return NGSPlatform_addSocialInterface(socialInterface.GetNativeInstanceReference());
	}

	/// <summary>
	/// Goes through AJavaTools.UI.ShowAlert, not through a native import of this class.
	/// </summary>
	public static void ShowGenericAlertPopup(string alertMessage) 
    {
        AJavaTools.UI.ShowAlert(string.Empty, alertMessage, "OK");
	}
	
	[DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_isGameCenterAvailable")]
	private static extern bool NGSPlatform_isGameCenterAvailable();
	[DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_getSocialInterface")]
	private static extern IntPtr NGSPlatform_getSocialInterface(int type);
	[DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_getNumSocialInterfaces")]
	private static extern int NGSPlatform_getNumSocialInterfaces();
	[DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_createSocialInterface")]
	private static extern IntPtr NGSPlatform_createSocialInterface ( string typeToken, bool customInterface );
    [DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_addSocialInterface")]
	private static extern int NGSPlatform_addSocialInterface(IntPtr socialInterfaceNativeReference);
	[DllImport (m_ExternalFileName, EntryPoint = "NGSPlatform_showGenericAlertPopup")]
	private static extern void NGSPlatform_showGenericAlertPopup(string alertMessage);
}
