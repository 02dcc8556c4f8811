/*
 * Owns a native push-notification details object. Every constructor creates one with the given
 * alert message and button text, passing string.Empty for any value left out, and the finalizer
 * deletes it. The setters change that native object in place.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXPushNotificationDetails
{
	private const string m_ExternalFileName = "ngserv";
	/// <summary>
	/// Public, so other code can pass it to native calls. It stays valid only while this wrapper is
	/// reachable, because finalization deletes the native object.
	/// </summary>
	public IntPtr m_ptr = IntPtr.Zero;

	public WELBELIXPushNotificationDetails()	{
		this.m_ptr = WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_New(string.Empty, string.Empty);
	}
	public WELBELIXPushNotificationDetails(string alertMessage)	{
		this.m_ptr = WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_New(alertMessage, string.Empty);
	}
	public WELBELIXPushNotificationDetails(string alertMessage, string buttonText)	{
		this.m_ptr = WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_New(alertMessage, buttonText);
	}
	/// <summary>
	/// Runs on the garbage collector's finalizer thread at an unpredictable time; any native holder
	/// of m_ptr must be done with it by then.
	/// </summary>
	~WELBELIXPushNotificationDetails()	{
		WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_Delete(this.m_ptr);
	}
	public void SetButtonText(string buttonText)	{
		WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_SetButtonText(this.m_ptr, buttonText);
	}
    public void SetAlertMessage(string alertMessage)    {
        WELBELIXPushNotificationDetails.WELBELIXPushNotificationDetails_SetAlertMessage(this.m_ptr, alertMessage);
	}

    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXPushNotificationDetails_New")]
    private static extern IntPtr WELBELIXPushNotificationDetails_New(string alertMessage, string buttonText);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXPushNotificationDetails_Delete")]
    private static extern void WELBELIXPushNotificationDetails_Delete(IntPtr ptr);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXPushNotificationDetails_SetButtonText")]
    private static extern void WELBELIXPushNotificationDetails_SetButtonText(IntPtr ptr, string buttonText);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXPushNotificationDetails_SetAlertMessage")]
    private static extern void WELBELIXPushNotificationDetails_SetAlertMessage(IntPtr ptr, string alertMessage);
	
}
