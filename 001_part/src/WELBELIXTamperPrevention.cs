/*
 * Wraps a native object created from a path and exposes calls that set and test a digest for each
 * key over a byte array, plus a persist call. Create is the entry point: it returns null when
 * native yields no object, and the finalizer destroys the native object.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXTamperPrevention
{

    ~WELBELIXTamperPrevention()
    {
      NGS_TamperPreventionDestroy(m_ptr);
    }
  
    public static WELBELIXTamperPrevention Create(string path, ref bool outHadPriorData, ref bool outDataWasValid)
    {
      // The two flags are passed by reference, so the native create call writes its findings
      // straight into the caller's variables. A zero handle yields null.
      IntPtr pReference = NGS_TamperPreventionCreate(path, ref outHadPriorData, ref outDataWasValid);
      if (pReference != IntPtr.Zero)  
      {
  	  return new WELBELIXTamperPrevention(pReference);  
      }
      return null;
    }

    public bool SetDigestForKey(string key, byte[] data, int dataLen)
    {
  	  // dataLen tells native how many bytes of data to read, so keep it no larger than
  	  // data.Length. The same rule applies in TestDigestForKey.
  	  return NGS_SetDigestForKey(m_ptr, key, data, dataLen);
    }
  
    public bool TestDigestForKey(string key, byte[] data, int dataLen)
    {
  	  return NGS_TestDigestForKey(m_ptr, key, data, dataLen);
    }
  
    public bool Persist()
    {
  	  return NGS_TamperPreventionPersist(m_ptr);
    }

    /// <summary>
    /// These imports name no calling convention, so they use the platform default rather than the
    /// explicit Cdecl used in the other wrappers.
    /// </summary>
    [DllImport("ngserv", EntryPoint = "NGS_TamperPreventionDestroy")]
    private static extern void NGS_TamperPreventionDestroy(IntPtr pTamperPreventionReference);  
    [DllImport("ngserv", EntryPoint = "NGS_TamperPreventionCreate")]
    private static extern IntPtr NGS_TamperPreventionCreate(string path, ref bool outDataExisted, ref bool outDataWasValid);
    [DllImport("ngserv", EntryPoint = "NGS_SetDigestForKey")]
    private static extern bool NGS_SetDigestForKey(IntPtr pTamperPreventionReference, string key, byte[] data, int dataLen);
    [DllImport("ngserv", EntryPoint = "NGS_TestDigestForKey")]
    private static extern bool NGS_TestDigestForKey(IntPtr pTamperPreventionReference, string key, byte[] data, int dataLen);
    [DllImport("ngserv", EntryPoint = "NGS_TamperPreventionPersist")]
    private static extern bool NGS_TamperPreventionPersist(IntPtr pTamperPreventionReference);
  
    public IntPtr m_ptr;

    const String m_ExternalFileName = "ngserv"; 

    public WELBELIXTamperPrevention(IntPtr ptr)
    {
      m_ptr = ptr;
    }
}
