/*
 * Wraps a native attribute collection held as an opaque handle in m_instPtr, and forwards each
 * query or insert to an exported function of the ngserv library with that handle as the first
 * argument. Attribute lookups get back a native pointer through a ref parameter and wrap it in a
 * WELBELIXAttribute. Inserting an attribute goes the other way and passes the attribute's own
 * native reference in. Building the collection from an IntPtr adopts a handle obtained elsewhere.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

public class WELBELIXAttributeCollection
{
	/// <summary>
	/// Library name the platform loader resolves for every DllImport below, so changing it moves
	/// all these entry points at once.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// Passed unchanged to every native call in this class; nothing here frees or replaces it after
	/// construction.
	/// </summary>
	protected IntPtr m_instPtr;

	[DllImport(m_ExternalFileName,EntryPoint="NGSCollection_GetCollectionFreshnessTimestamp")]
	private static extern UInt64 NGSCollection_GetCollectionFreshnessTimestamp(IntPtr pCollection);

	[DllImport(m_ExternalFileName,EntryPoint="NGSCollection_InsertAttribute")]
	private extern static WELBELIXAttribute.ErrorCode NGSCollection_InsertAttribute(IntPtr pCollection, IntPtr pAttribute);
	
	[DllImport(m_ExternalFileName,EntryPoint="NGSCollection_GetAttributeByName")]
	private extern static WELBELIXAttribute.ErrorCode NGSCollection_GetAttributeByName(IntPtr pCollection, string attributeName, ref IntPtr pOutAttribute);
	
	[DllImport (m_ExternalFileName, EntryPoint="NGSCollection_GetAttributeCount")]
	private extern static UInt32 NGSCollection_GetAttributeCount(IntPtr pCollection);
	
	[DllImport (m_ExternalFileName, EntryPoint="NGSCollection_GetAttributeByIndex")]
	private extern static WELBELIXAttribute.ErrorCode NGSCollection_GetAttributeByIndex(IntPtr pCollection, UInt32 index, ref IntPtr pOutAttribute );

	[DllImport (m_ExternalFileName, EntryPoint="NGSCollection_GetCollectionName")]
	private extern static string NGSCollection_GetCollectionName(IntPtr pCollection);

	[DllImport(m_ExternalFileName,EntryPoint="NGSCollection_GetLastUploadedTimestamp")]
	private static extern UInt64 NGSCollection_GetLastUploadedTimestamp(IntPtr pCollection);

    public WELBELIXAttributeCollection(IntPtr ptr) {
        m_instPtr = ptr;
    }

    public WELBELIXAttributeCollection(string collectionName) {
        m_instPtr = NGSCollection_new(collectionName );
    }
	
	private IntPtr NGSCollection_new(string collectionName) {
		return new System.IntPtr();
	}

	/// <summary>
	/// Exposes the handle so other wrappers can hand this collection to native calls, as
	/// InsertAttribute does in the opposite direction with attributes.
	/// </summary>
	public IntPtr GetNativeInstanceReference() {
		return m_instPtr;
	}

	public string GetCollectionName() { 
		return NGSCollection_GetCollectionName(m_instPtr); 
	}

	public UInt64 GetCollectionFreshnessTimestamp()
	{
		return NGSCollection_GetCollectionFreshnessTimestamp(m_instPtr);
	}

	public UInt64 GetLastUploadedTimestamp() {
		return NGSCollection_GetLastUploadedTimestamp(m_instPtr);
	}
	
	/// <summary>
	/// Sends the attribute's native reference rather than the managed wrapper, so the native
	/// collection only ever sees the underlying object.
	/// </summary>
	public WELBELIXAttribute.ErrorCode InsertAttribute(WELBELIXAttribute newAttribute)
	{
		return NGSCollection_InsertAttribute (m_instPtr, newAttribute.GetNativeInstanceReference ());
	}

    /// <summary>
    /// outAttribute is replaced with a new wrapper in every case, including when the returned code
    /// reports failure and the pointer is still zero, so callers must check the return value before
    /// using it.
    /// </summary>
    public WELBELIXAttribute.ErrorCode GetAttributeByName(string attributeName, ref WELBELIXAttribute outAttribute)
    {
        IntPtr pNewAttribute = (IntPtr)0;
        WELBELIXAttribute.ErrorCode errorEnum = NGSCollection_GetAttributeByName(m_instPtr, attributeName, ref pNewAttribute);
        outAttribute = new WELBELIXAttribute(pNewAttribute);
        return errorEnum;
    }

    /// <summary>
    /// Treats only the enum's default (zero) value as success; any other code returns null, which
    /// drops the specific error the native call gave.
    /// </summary>
    public WELBELIXAttribute GetAttributeByName(string attributeName)
    {
        IntPtr pNewAttribute = (IntPtr)0;
        WELBELIXAttribute.ErrorCode errorEnum = NGSCollection_GetAttributeByName(m_instPtr, attributeName, ref pNewAttribute);
        WELBELIXAttribute attribute = null;
        if (errorEnum != default(WELBELIXAttribute.ErrorCode))
            return null;

        attribute = new WELBELIXAttribute(pNewAttribute);
        return attribute;
    }

    public UInt32 GetAttributeCount() {
		return NGSCollection_GetAttributeCount(m_instPtr);
	}

	/// <summary>
	/// The index goes straight to native code with no range check here; GetAttributeCount gives the
	/// count to iterate against.
	/// </summary>
	public WELBELIXAttribute.ErrorCode GetAttributeByIndex(UInt32 index, ref WELBELIXAttribute outAttribute)
    {
        IntPtr pNewAttribute = (IntPtr)0;
        WELBELIXAttribute.ErrorCode errorEnum = NGSCollection_GetAttributeByIndex(m_instPtr, index, ref pNewAttribute);
        outAttribute = new WELBELIXAttribute(pNewAttribute);
        return errorEnum;
    }

    /// <summary>
    /// Same success rule as the by-name overload: a non-default error code yields null instead of a
    /// wrapper.
    /// </summary>
    public WELBELIXAttribute GetAttributeByIndex(UInt32 index)
    {
        IntPtr pNewAttribute = (IntPtr)0;
        WELBELIXAttribute.ErrorCode errorEnum = NGSCollection_GetAttributeByIndex(m_instPtr, index, ref pNewAttribute);
        WELBELIXAttribute attribute = null;
        if (errorEnum != default(WELBELIXAttribute.ErrorCode))
            return null;

        attribute = new WELBELIXAttribute(pNewAttribute);
        return attribute;
    }

}
