/*
 * Holds a native notifier pointer, either newly created or supplied by the caller, and forwards
 * the handler strings to it.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXNotifyFunctor
{
	private const string m_ExternalFileName = "ngserv";
	/// <summary>
	/// Public and mutable, so other code may read or replace the pointer; it is zero only if none
	/// was supplied or created.
	/// </summary>
	public IntPtr m_ptr = IntPtr.Zero ;


	/// <summary>
	/// Creates a new native notifier. This class frees nothing, unlike WELBELIXPushNotificationDetails.
	/// </summary>
	public WELBELIXNotifyFunctor()	{
		this.m_ptr = WELBELIXNotifyFunctor.WELBELIXNotifyForUnity_New();
	}
	public WELBELIXNotifyFunctor(IntPtr ptr)	{
		this.m_ptr = ptr;
	}
	/// <summary>
	/// All three strings go to the native notifier as they are, with no checks.
	/// </summary>
	public void SetNotifyHandler(string objectName, string methodName, string message)	{
		WELBELIXNotifyFunctor.WELBELIXNotifyForUnity_SetCallBackHandler(this.m_ptr, objectName, methodName, message);
	}
    
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXNotifyForUnity_New")]
    private static extern IntPtr WELBELIXNotifyForUnity_New();
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXNotifyForUnity_SetCallBackHandler")]
    private static extern void WELBELIXNotifyForUnity_SetCallBackHandler(IntPtr pNotify, string objectName, string methodName, string message);
	
}
