using System;
using System.Runtime.InteropServices;

/// <summary>
/// A named value of a user's attribute collection: an integer, an unsigned integer, a string or an
/// array of strings, with named meta attributes hanging off it. Wraps a native attribute; an
/// attribute made here belongs to the native side once it is added to a collection or a parent.
/// </summary>
public class WELBELIXAttribute
{
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// Result of an attribute operation; None is success and is 0, as
	/// WELBELIXServerObject.ErrorCode.SUCCESS is.
	/// </summary>
	public enum ErrorCode
	{
		None = 0,
		AttributeNotFound = 11,
		CollectionNotFound = 12,
		AttributeValueInvalid = 13,
		AttributeValueOutOfRange = 14,
		COLLECTION_DATA_ITEM_NOT_LOADED = 15,
		ENGINE_ATTRIBUTE_NOT_SET = 16,
		WELBELIX_ERR_EXPIRED = 17,
		WELBELIX_ERR_LIMIT_EXCEEDED = 18,
	}

	public IntPtr m_ptr;

	public WELBELIXAttribute(IntPtr ptr)
	{
		m_ptr = ptr;
	}

	public WELBELIXAttribute(string name, string value)
	{
		m_ptr = NGSAttribute_NewString(name, value);
	}

	public WELBELIXAttribute(string name, long value)
	{
		m_ptr = NGSAttribute_NewInteger(name, value);
	}

	public WELBELIXAttribute(string name, ulong value)
	{
		m_ptr = NGSAttribute_NewUInteger(name, value);
	}

	public IntPtr GetNativeInstanceReference()
	{
		return m_ptr;
	}

	public string getName()
	{
		return NGSAttribute_GetName(m_ptr);
	}

	/// <summary>
	/// The value as text; an integer reads as its decimal form.
	/// </summary>
	public string getVal_string()
	{
		return NGSAttribute_GetString(m_ptr, 0);
	}

	/// <summary>
	/// Element index of an array attribute; index 0 of a plain attribute is its value.
	/// </summary>
	public string getVal_string(uint index)
	{
		return NGSAttribute_GetString(m_ptr, index);
	}

	public long getVal_int64()
	{
		return NGSAttribute_GetInteger(m_ptr);
	}

	public ulong getVal_uint64()
	{
		return NGSAttribute_GetUInteger(m_ptr);
	}

	public uint GetArraySize()
	{
		return NGSAttribute_GetArraySize(m_ptr);
	}

	public ErrorCode Update(string value)
	{
		return NGSAttribute_UpdateString(m_ptr, value, 0);
	}

	/// <summary>
	/// Sets one element of an array attribute; index GetArraySize() appends one.
	/// </summary>
	public ErrorCode Update(string value, uint index)
	{
		return NGSAttribute_UpdateString(m_ptr, value, index);
	}

	public ErrorCode Update(long value)
	{
		return NGSAttribute_UpdateInteger(m_ptr, value);
	}

	public ErrorCode Update(ulong value)
	{
		return NGSAttribute_UpdateUInteger(m_ptr, value);
	}

	/// <summary>
	/// Null when this attribute has no meta attribute of that name.
	/// </summary>
	public WELBELIXAttribute GetMetaAttributeByName(string name)
	{
		IntPtr meta = NGSAttribute_GetMetaByName(m_ptr, name);
		return (meta != IntPtr.Zero) ? new WELBELIXAttribute(meta) : null;
	}

	public uint GetMetaAttributeCount()
	{
		return NGSAttribute_GetMetaCount(m_ptr);
	}

	public WELBELIXAttribute GetMetaAttributeByIndex(ref ErrorCode error, uint index)
	{
		IntPtr meta = IntPtr.Zero;
		error = NGSAttribute_GetMetaByIndex(m_ptr, index, ref meta);
		return (error == ErrorCode.None) ? new WELBELIXAttribute(meta) : null;
	}

	public ErrorCode InsertMetaAttribute(WELBELIXAttribute metaAttribute)
	{
		return NGSAttribute_InsertMeta(m_ptr, metaAttribute.m_ptr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_NewString")]
	private static extern IntPtr NGSAttribute_NewString(string name, string value);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_NewInteger")]
	private static extern IntPtr NGSAttribute_NewInteger(string name, long value);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_NewUInteger")]
	private static extern IntPtr NGSAttribute_NewUInteger(string name, ulong value);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetName")]
	private static extern string NGSAttribute_GetName(IntPtr attribute);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetString")]
	private static extern string NGSAttribute_GetString(IntPtr attribute, uint index);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetInteger")]
	private static extern long NGSAttribute_GetInteger(IntPtr attribute);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetUInteger")]
	private static extern ulong NGSAttribute_GetUInteger(IntPtr attribute);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetArraySize")]
	private static extern uint NGSAttribute_GetArraySize(IntPtr attribute);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_UpdateString")]
	private static extern ErrorCode NGSAttribute_UpdateString(IntPtr attribute, string value, uint index);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_UpdateInteger")]
	private static extern ErrorCode NGSAttribute_UpdateInteger(IntPtr attribute, long value);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_UpdateUInteger")]
	private static extern ErrorCode NGSAttribute_UpdateUInteger(IntPtr attribute, ulong value);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetMetaByName")]
	private static extern IntPtr NGSAttribute_GetMetaByName(IntPtr attribute, string name);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetMetaCount")]
	private static extern uint NGSAttribute_GetMetaCount(IntPtr attribute);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_GetMetaByIndex")]
	private static extern ErrorCode NGSAttribute_GetMetaByIndex(IntPtr attribute, uint index, ref IntPtr outMeta);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSAttribute_InsertMeta")]
	private static extern ErrorCode NGSAttribute_InsertMeta(IntPtr attribute, IntPtr metaAttribute);
}
