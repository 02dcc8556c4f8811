/*
 * Static facade over a native content manager in ngserv that keeps no managed state. Upload, fetch
 * (own or a friend's file) and delete calls only start native work. Progress and results are read
 * back later through the status, the current file name, and the response length and data queries.
 * Lock and Unlock toggle a native lock.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class WELBELIXContentManager
{
	/// <summary>
	/// Values are implicit from zero: UPLOADING 0, DOWNLOADING 1, DELETING 2, IDLE 3, LOCK 4.
	/// NUM_CMS is then 5, the count of real states, and CMS_INVALID is 6.
	/// </summary>
	public enum ContentManagerStatus
	{
		CMS_UPLOADING=0,
		CMS_DOWNLOADING,
		CMS_DELETING,
		CMS_IDLE,
		CMS_LOCK,
		NUM_CMS,
		CMS_INVALID
	};
	
	const string m_ExternalFileName = "ngserv";
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_UploadContent")]
	static extern void WELBELIXContentManager_UploadContent(string filename, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] pData, int dataLength);

	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_GetContentSelf")]
	static extern void WELBELIXContentManager_GetContentSelf(string filename);
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_GetContentFriend")]
	static extern void WELBELIXContentManager_GetContentFriend(int friendId, string filename);
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_GetResponseLength")]
	static extern int WELBELIXContentManager_GetResponseLength();
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_GetResponseData")]
	static extern void WELBELIXContentManager_GetResponseData([MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] byte[] pData);
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_DeleteContent")]
	static extern void WELBELIXContentManager_DeleteContent(string filename);
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_getContentManagerStatus")]
	static extern ContentManagerStatus WELBELIXContentManager_getContentManagerStatus();
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_Lock")]
	static extern void WELBELIXContentManager_Lock();
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_Unlock")]
	static extern void WELBELIXContentManager_Unlock();
	
	[DllImport(m_ExternalFileName,EntryPoint="WELBELIXContentManager_GetCurrentFileName")]
	static extern string WELBELIXContentManager_GetCurrentFileName();
	
	
	
	/// <summary>
	/// SizeParamIndex=2 makes the marshaller take dataLength as the number of bytes of pData to
	/// pass, so a value other than pData.Length changes what native code receives.
	/// </summary>
	public static void UploadContent(string filename, byte[] pData, int dataLength) {
		WELBELIXContentManager_UploadContent(filename, pData, dataLength);
	}

	public static void GetContentSelf(string filename) {
		WELBELIXContentManager_GetContentSelf(filename);
	}
	
	public static void GetContentFriend(int friendId, string filename) {
		WELBELIXContentManager_GetContentFriend(friendId, filename);
	}
	
	public static int GetResponseLength() {
		return WELBELIXContentManager_GetResponseLength();
	}
	
	/// <summary>
	/// The array reaches native code as a pointer to its first element, so it must already be
	/// allocated; GetResponseLength reports the native response size to allocate it with.
	/// </summary>
	public static void GetResponseData(byte[] pData) {
		WELBELIXContentManager_GetResponseData(pData);
	}
	
	public static void DeleteContent(string filename) {
		WELBELIXContentManager_DeleteContent(filename);
	}
	
	public static WELBELIXContentManager.ContentManagerStatus GetContentManagerStatus() {
		return WELBELIXContentManager_getContentManagerStatus();
	}
	
	/// <summary>
	/// Lock and Unlock only forward to native code; nothing here tracks whether the lock is
	/// currently held.
	/// </summary>
	public static void Lock() {
		WELBELIXContentManager_Lock();
	}
	
	public static void Unlock() {
		WELBELIXContentManager_Unlock();
	}
	
	public static string GetCurrentFileName() {
		return WELBELIXContentManager_GetCurrentFileName();
	}
}
