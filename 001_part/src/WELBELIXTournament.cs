/*
 * Wraps a native tournament pointer and reads its name, round count, rounds, four date values and
 * named attributes through ngserv entry points. Every getter fetches the pointer through
 * GetNativeInstanceReference and returns the native result without change. Rounds come back as
 * WELBELIXTournamentRound wrappers around pointers that native hands out. The class has no
 * finalizer, so discarding a wrapper releases nothing on the native side.
 */
using System;
using System.Runtime.InteropServices;


public class WELBELIXTournament
{
	public WELBELIXTournament(IntPtr pInstance)
	{
		// WELBELIXTournamentManager's getters only construct this class with a nonzero pointer,
		// and the pointer is stored as given.
		m_ptr = pInstance;
	}

	public IntPtr GetNativeInstanceReference()
	{
		return m_ptr;
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetName", CallingConvention = CallingConvention.Cdecl)]
		private static extern string NGSTournament_GetName(IntPtr pTournament);
		public string GetName()
		{
			return NGSTournament_GetName(GetNativeInstanceReference());
		}

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetStringAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournament_GetStringAttributeValue(IntPtr pTournament, string attributeName, ref string outValue, string collectionName);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetIntegerAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournament_GetIntegerAttributeValue(IntPtr pTournament, string attributeName, ref long outValue, string collectionName);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetUIntegerAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournament_GetUIntegerAttributeValue(IntPtr pTournament, string attributeName, ref ulong outValue, string collectionName);


	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetNumRounds", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournament_GetNumRounds(IntPtr pTournament);
	public int GetNumRounds()
	{
		return NGSTournament_GetNumRounds(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetRound", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournament_GetRound(IntPtr pTournament, int round);
	public WELBELIXTournamentRound GetRound(int round)
	{
		// Each call allocates a new round wrapper, so two calls with the same number give distinct
		// objects around whatever pointer native returns.
		return new WELBELIXTournamentRound(NGSTournament_GetRound(GetNativeInstanceReference(), round));
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetJoinStartDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournament_GetJoinStartDateMS(IntPtr pTournament);
	public long GetJoinStartDateMS()
	{
		// Returns the native 64-bit value with no conversion to DateTime. The same holds for the
		// other three date getters.
		return NGSTournament_GetJoinStartDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetJoinEndDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournament_GetJoinEndDateMS(IntPtr pTournament);
	public long GetJoinEndDateMS()
	{
		return NGSTournament_GetJoinEndDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetPlayStartDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournament_GetPlayStartDateMS(IntPtr pTournament);
	public long GetPlayStartDateMS()
	{
		return NGSTournament_GetPlayStartDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournament_GetPlayEndDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournament_GetPlayEndDateMS(IntPtr pTournament);
	public long GetPlayEndDateMS()
	{
		return NGSTournament_GetPlayEndDateMS(GetNativeInstanceReference());
	}

    public WELBELIXAttribute.ErrorCode GetStringAttributeValue(string attributeName, ref string outValue, string collectionName)
    {
        // outValue is passed by reference so that native can write the result into it, and the
        // returned ErrorCode reports the outcome. collectionName is forwarded as given.
        return NGSTournament_GetStringAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

    public WELBELIXAttribute.ErrorCode GetIntegerAttributeValue(string attributeName, ref long outValue, string collectionName)
    {
        // ref long gives native a 64-bit slot to fill. The unsigned reader below uses ulong for
        // the same purpose.
        return NGSTournament_GetIntegerAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

    public WELBELIXAttribute.ErrorCode GetUIntegerAttributeValue(string attributeName, ref ulong outValue, string collectionName)
    {
        return NGSTournament_GetUIntegerAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

	/// <summary>
	/// Read only through GetNativeInstanceReference, which every native call in this class goes
	/// through.
	/// </summary>
	private IntPtr m_ptr;
	private const string m_ExternalFileName = "ngserv";

}
