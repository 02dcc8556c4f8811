/*
 * Wraps a native message pointer and reads each field through a native call on demand, with
 * nothing cached on the managed side. CreateMessage is the factory: it rejects a zero pointer,
 * asks the native side for the subtype through the static GetMessageSubType, and picks the managed
 * class from that subtype. The three enums come back from native calls as integers, so their
 * member order fixes the numbers the native code must use.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXMessage
{
	/// <summary>
	/// Values run by position from IGNORED = 0 up to MSG_TYPE_ALERT = 10, so inserting or
	/// reordering a name shifts every later value.
	/// </summary>
	public enum MsgSubType
	{
		IGNORED = 0,
		INVALID,
		BASE,
		TEXT,
		AWARD,
		CUSTOM,
		GIFT,
		LAUNCH_URL,
		PROMPT,
		MSG_MULTIPLE,
		MSG_TYPE_ALERT,
	}
	/// <summary>
	/// IMMEDIATE is 0 and High is 6 by position; the order has to stay in step with the native
	/// values.
	/// </summary>
	public enum PriorityType
	{
		IMMEDIATE,
		MENU,
		LAUNCH_ONLY,
		RESUME,
		DEFERRED,
		TurnBased,
		High,
	}
	/// <summary>
	/// CLIENT through PluginOnly are 0 to 3 by position.
	/// </summary>
	public enum TargetLayerType
	{
		CLIENT,
		SYSTEM,
		ClientOnly,
		PluginOnly,
	}
	private const string m_ExternalFileName = "ngserv";
	/// <summary>
	/// Native message pointer, set once by the constructor; subclasses reach it through
	/// GetNativeInstanceReference.
	/// </summary>
	protected IntPtr m_instPtr;

	// Public methods
	public WELBELIXMessage(IntPtr ptr)
	{
		this.m_instPtr = ptr;
	}
	/// <summary>
	/// Returns null for a zero pointer, so queue lookups yield null rather than a wrapper around
	/// nothing; otherwise a new object is built on each call.
	/// </summary>
	public static WELBELIXMessage CreateMessage(IntPtr instanceReference) {
        WELBELIXMessage retVal = null;
        
        if (instanceReference != IntPtr.Zero) {
            WELBELIXMessage.MsgSubType messageSubType = WELBELIXMessage.GetMessageSubType(instanceReference);
            switch (messageSubType)
            {
                // Only AWARD has its own subclass; every other subtype, INVALID and IGNORED among
                // them, becomes a plain WELBELIXMessage.
                case MsgSubType.AWARD:
                    retVal = new WELBELIXMessageAward(instanceReference);
                    break;
                default:
                    retVal = new WELBELIXMessage(instanceReference);
                    break;
            }
        } 
        
        return retVal;        
    }
	
	public IntPtr GetNativeInstanceReference() {
        return m_instPtr;
	}
	/// <summary>
	/// Wraps the native sender pointer in a new WELBELIXRemoteUser without checking it for zero.
	/// </summary>
	public WELBELIXRemoteUser GetSender()	{
		return new WELBELIXRemoteUser(WELBELIXMessage.WELBELIXMessage_GetSender(this.m_instPtr));
	}
	public int CheckTime(long inputTime)	{
		return WELBELIXMessage.WELBELIXMessage_CheckTime(this.m_instPtr, inputTime);
	}
	public bool Apply()	{
		return WELBELIXMessage.WELBELIXMessage_Apply(this.m_instPtr);
	}
	public bool IsAcked()	{
		return WELBELIXMessage.WELBELIXMessage_IsAcked(this.m_instPtr);
	}
	public void Ack()	{
		WELBELIXMessage.WELBELIXMessage_Ack(this.m_instPtr);
	}
	public long GetId()	{
		return WELBELIXMessage.WELBELIXMessage_GetId(this.m_instPtr);
	}
	public string GetMsgAsString()	{
		return WELBELIXMessage.WELBELIXMessage_GetMsgAsString(this.m_instPtr);
	}

	/// <summary>
	/// Virtual, so a subclass may supply different text; WELBELIXMessageAward does not override it.
	/// </summary>
	public virtual string GetMessageText()  {
		return WELBELIXMessage.WELBELIXMessage_GetMessageText(this.m_instPtr);
	}
	public WELBELIXMessage.PriorityType GetPriority()	{
		return WELBELIXMessage.WELBELIXMessage_GetPriority(this.m_instPtr);
	}
	public WELBELIXMessage.TargetLayerType GetTargetLayer()	{
		return WELBELIXMessage.WELBELIXMessage_GetTargetLayer(this.m_instPtr);
	}
	public WELBELIXMessage.MsgSubType GetMessageSubType() {
		return WELBELIXMessage.WELBELIXMessage_GetMessageSubType(this.m_instPtr);
	}
	/// <summary>
	/// The static form works on a bare pointer, which lets CreateMessage read the subtype before
	/// any wrapper exists.
	/// </summary>
	public static WELBELIXMessage.MsgSubType GetMessageSubType(IntPtr messageReference) {
		return WELBELIXMessage.WELBELIXMessage_GetMessageSubType(messageReference);
	}

    // native call wrappers
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetSender")]
	private static extern IntPtr WELBELIXMessage_GetSender(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_CheckTime")]
	private static extern int WELBELIXMessage_CheckTime(IntPtr msg, long inputTime);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_Apply")]
	private static extern bool WELBELIXMessage_Apply(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_IsAcked")]
	private static extern bool WELBELIXMessage_IsAcked(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_Ack")]
	private static extern void WELBELIXMessage_Ack(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetId")]
	private static extern long WELBELIXMessage_GetId(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetMsgAsString")]
	private static extern string WELBELIXMessage_GetMsgAsString(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetMessageText")]
	private static extern string WELBELIXMessage_GetMessageText(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetPriority")]
	private static extern PriorityType WELBELIXMessage_GetPriority(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetTargetLayer")]
	private static extern TargetLayerType WELBELIXMessage_GetTargetLayer(IntPtr msg);
    [DllImport (m_ExternalFileName, EntryPoint = "WELBELIXMessage_GetMessageSubType")]
	private static extern MsgSubType WELBELIXMessage_GetMessageSubType(IntPtr msg);
}
