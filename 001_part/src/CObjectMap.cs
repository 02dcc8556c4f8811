/*
 * Wraps a native JSON object tree and exposes typed lookups by path. CreateObjectRepresentation
 * parses a JSON string in native code and wraps the returned handle. Each GetValue overload
 * resolves the path, checks the node's native type tag and writes its ref argument only when the
 * tag matches. The finalizer destroys the handle, so the native tree lives until this wrapper is
 * garbage collected.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;

public class CObjectMap
{
	/// <summary>
	/// Name of the native library that every import in this class binds to.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";
	
	/// <summary>
	/// The finalizer passes this handle to CObjectMap_destroy, so a copy taken from here must not
	/// be used after this object is collected.
	/// </summary>
	public IntPtr m_ptr;

    /// <summary>
    /// NO_PATH means the path resolved to nothing; TYPE_MISMATCH means it resolved to a node of
    /// another type.
    /// </summary>
    public enum ErrorCode
    {
        NO_ERROR,
        TYPE_MISMATCH,
        NO_PATH
    }

    /// <summary>
    /// Values follow declaration order, 0 to 5, and are compared with the tag the native side
    /// returns, so reordering breaks every type check.
    /// </summary>
    private enum Type
    {
        COM_TYPE_OBJECT,
        COM_TYPE_ARRAY,
        COM_TYPE_BOOL,
        COM_TYPE_INT,
        COM_TYPE_STRING,
        COM_TYPE_NULL
    }

	[DllImport(m_ExternalFileName, EntryPoint="CObjectMap_destroy")]
	private static extern void CObjectMap_destroy(System.IntPtr ptr);
	[DllImport(m_ExternalFileName, EntryPoint="CObjectMap_CreateObjectRepresentationFromString")]
	private static extern System.IntPtr CObjectMap_CreateObjectRepresentationFromString(string inputJSON);
	/// <summary>
	/// A zero result is treated as a missing path; the returned value pointer is never destroyed by
	/// this class.
	/// </summary>
	[DllImport(m_ExternalFileName, EntryPoint="CObjectMap_getDataAt")]
	private static extern System.IntPtr CObjectMap_getDataAt(System.IntPtr ptr, string path, string pathSeparator);
	[DllImport(m_ExternalFileName, EntryPoint="CObjectMapValue_getType")]
	private static extern Type CObjectMapValue_getType(System.IntPtr objectMapReference);
    [DllImport(m_ExternalFileName, EntryPoint = "CObjectMapBool_get")]
    private static extern bool CObjectMapBool_get(System.IntPtr objectMapReference);
    [DllImport(m_ExternalFileName, EntryPoint = "CObjectMapInt_get")]
    private static extern ulong CObjectMapInt_get(System.IntPtr objectMapReference);
    [DllImport(m_ExternalFileName, EntryPoint = "CObjectMapString_get")]
    private static extern string CObjectMapString_get(System.IntPtr objectMapReference);

    /// <summary>
    /// The finalizer will destroy ptr, so the same pointer must not be wrapped by two instances.
    /// </summary>
    public CObjectMap(System.IntPtr ptr)
    {
        m_ptr = ptr;
    }

    ~CObjectMap()
    {
        CObjectMap_destroy(m_ptr);
    }

    /// <summary>
    /// Starts at NO_PATH, becomes TYPE_MISMATCH once the path resolves, and becomes NO_ERROR only
    /// for a COM_TYPE_BOOL node; in the first two cases boolValue keeps whatever the caller passed
    /// in.
    /// </summary>
    public ErrorCode GetValue(string path, string pathSeparator, ref bool boolValue)
    {
        ErrorCode eErrorCode = ErrorCode.NO_PATH;
        System.IntPtr ptrValue = CObjectMap_getDataAt(m_ptr, path, pathSeparator);
        if (ptrValue != IntPtr.Zero)
        {
            eErrorCode = ErrorCode.TYPE_MISMATCH;
            if (Type.COM_TYPE_BOOL == CObjectMapValue_getType(ptrValue))
            {
                eErrorCode = ErrorCode.NO_ERROR;
                boolValue = CObjectMapBool_get(ptrValue);
            }
        }
        return eErrorCode;
    }

    /// <summary>
    /// Native integers are read as ulong; the same COM_TYPE_INT tag serves both integer overloads.
    /// </summary>
    public ErrorCode GetValue(string path, string pathSeparator, ref ulong intValue)
    {
        ErrorCode eErrorCode = ErrorCode.NO_PATH;
        System.IntPtr ptrValue = CObjectMap_getDataAt(m_ptr, path, pathSeparator);
        if (ptrValue != IntPtr.Zero)
        {
            eErrorCode = ErrorCode.TYPE_MISMATCH;
            if (Type.COM_TYPE_INT == CObjectMapValue_getType(ptrValue))
            {
                eErrorCode = ErrorCode.NO_ERROR;
                intValue = CObjectMapInt_get(ptrValue);
            }
        }

        return eErrorCode;
    }

    /// <summary>
    /// Same lookup as the ulong overload, then a cast that under C#'s default unchecked context
    /// turns a stored 18446744073709551615 into -1.
    /// </summary>
    public ErrorCode GetValue(string path, string pathSeparator, ref long intValue)
    {
        ErrorCode eErrorCode = ErrorCode.NO_PATH;
        System.IntPtr ptrValue = CObjectMap_getDataAt(m_ptr, path, pathSeparator);
        if (ptrValue != IntPtr.Zero)
        {
            eErrorCode = ErrorCode.TYPE_MISMATCH;
            if (Type.COM_TYPE_INT == CObjectMapValue_getType(ptrValue))
            {
                eErrorCode = ErrorCode.NO_ERROR;
                intValue = (long)CObjectMapInt_get(ptrValue);
            }
        }

        return eErrorCode;
    }

    /// <summary>
    /// The native string is marshalled into a managed string on a match.
    /// </summary>
    public ErrorCode GetValue(string path, string pathSeparator, ref string stringValue)
    {
        ErrorCode eErrorCode = ErrorCode.NO_PATH;
        System.IntPtr ptrValue = CObjectMap_getDataAt(m_ptr, path, pathSeparator);
        if (ptrValue != IntPtr.Zero)
        {
            eErrorCode = ErrorCode.TYPE_MISMATCH;
            if (Type.COM_TYPE_STRING == CObjectMapValue_getType(ptrValue))
            {
                eErrorCode = ErrorCode.NO_ERROR;
                stringValue = CObjectMapString_get(ptrValue);
            }
        }
        return eErrorCode;
    }

    /// <summary>
    /// Succeeds only for a JSON null node and then sets objectValue to null; object, array and
    /// other nodes give TYPE_MISMATCH, so this overload tests for null rather than fetching a
    /// value.
    /// </summary>
    public ErrorCode GetValue(string path, string pathSeparator, ref object objectValue)
    {
        ErrorCode eErrorCode = ErrorCode.NO_PATH;
        System.IntPtr ptrValue = CObjectMap_getDataAt(m_ptr, path, pathSeparator);
        if (ptrValue != IntPtr.Zero)
        {
            eErrorCode = ErrorCode.TYPE_MISMATCH;
            if (Type.COM_TYPE_NULL == CObjectMapValue_getType(ptrValue))
            {
                eErrorCode = ErrorCode.NO_ERROR;
                objectValue = null;
            }
        }
        return eErrorCode;
    }

    /// <summary>
    /// Returns null instead of throwing when the native parser yields no handle, so callers must
    /// check the result.
    /// </summary>
    public static CObjectMap CreateObjectRepresentation(string buffer)
    {
        CObjectMap objectMap = null;

        System.IntPtr ptrValue = CObjectMap_CreateObjectRepresentationFromString(buffer);
        if (ptrValue != IntPtr.Zero)
            objectMap = new CObjectMap(ptrValue);

        return objectMap;
    }
}
