/*
 * Wraps a native message queue, itself a WELBELIXServerObject, and turns native message pointers
 * into managed messages. It also exposes counts, acknowledgement marking and reset. Message
 * lookups go through WELBELIXMessage.CreateMessage, so a missing pointer comes back as null and an
 * award message as WELBELIXMessageAward. Callbacks use the same two-stage scheme as the local
 * user: a delegate is stored under a pointer:name key, and the native queue is then asked to
 * register.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXMessageQueue : WELBELIXServerObject
{
	private const string m_ExternalFileName = "ngserv";

	public WELBELIXMessageQueue(IntPtr ptr) : base(ptr) {}
	/// <summary>
	/// msgIndex is passed through unchecked; a zero native result becomes null via CreateMessage,
	/// as in GetMessageById below.
	/// </summary>
	public WELBELIXMessage GetMessageByIndex(int msgIndex)   {
		IntPtr instanceReference = WELBELIXMessageQueue.WELBELIXMessageQ_GetMessageByIndex (this.GetNativeInstanceReference(), msgIndex);
		return WELBELIXMessage.CreateMessage(instanceReference);
	}
	public WELBELIXMessage GetMessageById(long msgId) {
		IntPtr instanceReference = WELBELIXMessageQueue.WELBELIXMessageQ_GetMessageById(this.GetNativeInstanceReference(), msgId);
		return WELBELIXMessage.CreateMessage(instanceReference);
	}
	public void Reset(string channelType, long channelId, string recipientType, long recipientId)	{
		WELBELIXMessageQueue.WELBELIXMessageQ_Reset(this.m_ptr, channelType, channelId, recipientType, recipientId);
	}
	public bool MarkMessageForAck(long msgId)	{
        return WELBELIXMessageQueue.WELBELIXMessageQ_MarkMessageForAck(this.m_ptr, msgId);
	}
	public int GetNumMessagesToAck()	{
		return WELBELIXMessageQueue.WELBELIXMessageQ_GetNumMessagesToAck(this.m_ptr);
	}
	public int GetNumMessagesToProcess()	{
		return WELBELIXMessageQueue.WELBELIXMessageQ_GetNumMessagesToProcess(this.m_ptr);
	}
	public long GetRecipientId()  {
        return WELBELIXMessageQueue.WELBELIXMessageQ_GetRecipientId(this.m_ptr);
	}
	/// <summary>
	/// Stores delegateMethod under the key for notificationName and calls native registration only
	/// if that succeeded. Otherwise the store's error code is returned and the native side is not
	/// touched.
	/// </summary>
	public WELBELIXServerObject.DelegateErrorCode RegisterDelegateForNotification( 
		WELBELIXMessageQueue.WELBELIXMessageQDelegateMethod delegateMethod, 
		string notificationName 
	) {
        WELBELIXServerObject.DelegateErrorCode errorCode = WELBELIXServerObject.DelegateErrorCode.NO_ERROR;
        // Same key form as WELBELIXLocalUser, for example pointer 4096 with name "A" gives
        // "4096:A".
        string keyname = m_ptr + ":" + notificationName;
		errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, delegateMethod);
		if (errorCode == WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
            errorCode = WELBELIXMessageQueue.WELBELIXMessageQ_RegisterDelegate(this.m_ptr, string.Empty);
		}
		return errorCode;
	}

    /// <summary>
    /// Stores the two queue callbacks in order, returning at the first error with any earlier one
    /// left stored, then enables native delivery.
    /// </summary>
    public WELBELIXServerObject.DelegateErrorCode RegisterDelegateObject(WELBELIXMessageQDelegateInterface delegateObject)
    {
        WELBELIXServerObject.DelegateErrorCode errorCode = WELBELIXServerObject.DelegateErrorCode.NO_ERROR;
        string keyname = m_ptr + ":" + "ReceiveNotifyMessagesReceived";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new WELBELIXMessageQDelegateMethod(delegateObject.ReceiveNotifyMessagesReceived));
        if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)
        {
            return errorCode;
        }
        keyname = m_ptr + ":" + "ReceiveNotifyOutgoingMessagesSent";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new WELBELIXMessageQDelegateMethod(delegateObject.ReceiveNotifyOutgoingMessagesSent));
        if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)
        {
            return errorCode;
        }
        return WELBELIXMessageQueue.WELBELIXMessageQ_RegisterDelegate(this.m_ptr, string.Empty);
    }

	/// <summary>
	/// Callback shape for both queue notifications: the queue itself plus numMessages from the
	/// native side.
	/// </summary>
	public delegate void WELBELIXMessageQDelegateMethod(WELBELIXMessageQueue msgQ, int numMessages);

	/// <summary>
	/// Uses explicit values rather than positions, so gaps are allowed. TESTMESSAGE and
	/// GENERIC_NOTIFY share 11, so converting 11 to text cannot tell them apart, and a switch may
	/// list only one of them as a case.
	/// </summary>
	public enum EnvelopeType
	{
		INVALID		= 0,
		FRIENDREQUEST= 2,
		NULL         = 10,
		TESTMESSAGE  = 11,
		GENERIC_NOTIFY=11,
		TEXT         = 20,
		LAUNCHURL    = 30,
		LAUNCHURL_PROMPT = 31,
        GIFT         = 40,
		GLUGIFT      = 41,
        BONUS        = 50,
		BONUS_SKU    = 51,
		JSON         = 100,
        PROMPT       = 300,
		CUSTOM_START = 1000
	};

    // native call wrappers	
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_Reset")]
	private static extern void WELBELIXMessageQ_Reset(IntPtr messageQ, string channelType, long channelId, string recipientType, long recipientId);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_GetNumMessagesToProcess")]
	private static extern int WELBELIXMessageQ_GetNumMessagesToProcess(IntPtr messageQ);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_MarkMessageForAck")]
	private static extern bool WELBELIXMessageQ_MarkMessageForAck(IntPtr messageQ, long msgId);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_GetRecipientId")]
	private static extern long WELBELIXMessageQ_GetRecipientId(IntPtr messageQ);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_GetNumMessagesToAck")]
	private static extern int WELBELIXMessageQ_GetNumMessagesToAck(IntPtr messageQ);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_RegisterDelegate")]
    protected static extern WELBELIXServerObject.DelegateErrorCode WELBELIXMessageQ_RegisterDelegate(IntPtr pUser, string delegateObjectName);
    
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_GetMessageByIndex")]
	private static extern IntPtr WELBELIXMessageQ_GetMessageByIndex(IntPtr msgQ, int msgIndex);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessageQ_GetMessageById")]
	private static extern IntPtr WELBELIXMessageQ_GetMessageById(IntPtr msgQ, long msgId);
}
