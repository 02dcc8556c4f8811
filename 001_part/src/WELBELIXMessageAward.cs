/*
 * Holds two wrappers over native pointers. WELBELIXAward reads award values through native
 * getters. WELBELIXMessageAward is the message subclass CreateMessage builds for AWARD, and it
 * hands out a WELBELIXAward for its award pointer. Neither class frees native memory.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXAward {

    private const string m_ExternalFileName = "ngserv";
    protected IntPtr m_instPtr;

	public WELBELIXAward(IntPtr ptr) {
        m_instPtr = ptr;
    }

    public IntPtr GetNativeInstanceReference() {
        return m_instPtr;
    }
	
	/// <summary>
	/// Each getter is virtual and queries the native award again on every call; values are not
	/// cached.
	/// </summary>
	public virtual long GetExperience() {
        return WELBELIXAward.WELBELIXAward_GetExperience(GetNativeInstanceReference());
    }
    
    public virtual long GetHardCurrency() {
        return WELBELIXAward.WELBELIXAward_GetHardCurrency(GetNativeInstanceReference());
    }

    public virtual long GetSoftCurrency() {
        return WELBELIXAward.WELBELIXAward_GetSoftCurrency(GetNativeInstanceReference());
    }

    /// <summary>
    /// The native call writes into outNumItems through the ref, so the caller's variable holds the
    /// native value after return, alongside the string returned for itemIndex.
    /// </summary>
    public virtual string GetItems(int itemIndex, ref int outNumItems) {
        return WELBELIXAward.WELBELIXAward_GetItems(GetNativeInstanceReference(), itemIndex, ref outNumItems);
    }

    public virtual int GetNumItemTypes() {
        return WELBELIXAward.WELBELIXAward_GetNumItemTypes(GetNativeInstanceReference());
    }
    
    // native call wrappers
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXAward_GetExperience")]
	protected static extern long WELBELIXAward_GetExperience(IntPtr msg);
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXAward_GetHardCurrency")]
	protected static extern long WELBELIXAward_GetHardCurrency(IntPtr msg);
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXAward_GetSoftCurrency")]
	protected static extern long WELBELIXAward_GetSoftCurrency(IntPtr msg);
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXAward_GetItems")]
	protected static extern string WELBELIXAward_GetItems(IntPtr msg, int itemIndex, ref int outNumItems);
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXAward_GetNumItemTypes")]
	protected static extern int WELBELIXAward_GetNumItemTypes(IntPtr msg);
    
}


/// <summary>
/// Message subclass built by WELBELIXMessage.CreateMessage for AWARD messages.
/// </summary>
public class WELBELIXMessageAward : WELBELIXMessage {

    private const string m_ExternalFileName = "ngserv";

    public WELBELIXMessageAward(IntPtr ptr) : base(ptr) {
    }

	/// <summary>
	/// Looks up the award pointer from this message's pointer and wraps it in a new WELBELIXAward
	/// on each call, with no zero check.
	/// </summary>
	public WELBELIXAward GetAward() {
		return new WELBELIXAward(WELBELIXMessageAward.WELBELIXMessageAward_GetAwardReference(GetNativeInstanceReference()));
	}
	
    // native call wrappers
    [DllImport(m_ExternalFileName, EntryPoint = "WELBELIXMessageAward_GetAwardReference")]
	protected static extern IntPtr WELBELIXMessageAward_GetAwardReference(IntPtr msg);
}
