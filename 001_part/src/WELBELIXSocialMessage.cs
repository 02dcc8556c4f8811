/*
 * Owns one native social message through a pointer, forwards key-value parameters to it with
 * SetParam, and deletes it when the garbage collector finalizes the wrapper.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXSocialMessage
{
	public WELBELIXSocialMessage(IntPtr socialMessageReference)
	{
		m_ptr = socialMessageReference;
	}

	~WELBELIXSocialMessage()
	{
		WELBELIXSocialMessage_Delete(m_ptr);
	}

	// Delete the social message. Native call.
	[DllImport(m_ExternalFileName, EntryPoint = "WELBELIXSocialMessage_Delete", CallingConvention = CallingConvention.Cdecl)]
	private static extern void WELBELIXSocialMessage_Delete(IntPtr ptr);

	// Set the social message parameters using key-value pairs. Native call.
	[DllImport(m_ExternalFileName, EntryPoint = "WELBELIXSocialMessage_SetParam", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool WELBELIXSocialMessage_SetParam(IntPtr ptr, String key, String value);
	public bool SetParam(String key, String value)
	{
		return WELBELIXSocialMessage_SetParam(m_ptr, key, value);
	}
	
	/// <summary>
	/// Public so that WELBELIXSocialInterface.PostMessage can pass it to native. It is not cleared
	/// after the finalizer deletes the native object.
	/// </summary>
	public IntPtr m_ptr;
	const String m_ExternalFileName = "ngserv";
}
