/*
 * Wraps one native tournament round on top of WELBELIXServerObject and reads the handle through
 * GetNativeInstanceReference for each call. It joins the round, refreshes its status from the
 * server, looks up the prize for a finishing place and a bracket through GetMyBracket, and reports
 * dates, participant limits and two flags. Pointer results map zero to null and otherwise get a
 * new wrapper, while scalar and ErrorCode results come back exactly as native returned them.
 * WELBELIXTournament.GetRound constructs these wrappers from native round pointers.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXTournamentRound : WELBELIXServerObject
{
	/// <summary>
	/// Hands the pointer to the base class, and this class keeps no handle of its own.
	/// </summary>
	public WELBELIXTournamentRound(IntPtr pInstance)
		: base(pInstance)
	{
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetRoundNumber", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentRound_GetRoundNumber(IntPtr pTournamentRound);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetParentTournament", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentRound_GetParentTournament(IntPtr pTournamentRound);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetStringAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentRound_GetStringAttributeValue(IntPtr pTournament, string attributeName, ref string outValue, string collectionName);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetIntegerAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentRound_GetIntegerAttributeValue(IntPtr pTournament, string attributeName, ref long outValue, string collectionName);

    [DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetUIntegerAttributeValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentRound_GetUIntegerAttributeValue(IntPtr pTournament, string attributeName, ref ulong outValue, string collectionName);

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_Join", CallingConvention = CallingConvention.Cdecl)]
	private static extern WELBELIXServerObject.ErrorCode NGSTournamentRound_Join(IntPtr pTournamentRound);
	public WELBELIXServerObject.ErrorCode Join()
	{
		// Returns the native ErrorCode unchanged. No participation state is cached here, so
		// IsParticipating asks native afresh each time.
		return NGSTournamentRound_Join(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetPrizeReferenceForPlace", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentRound_GetPrizeReferenceForPlace(IntPtr msg, int place);
	public WELBELIXAward GetPrizeForPlace(int place)
	{
		// place is forwarded as given. A zero reference yields null; otherwise a new WELBELIXAward
		// wraps the pointer.
		IntPtr reference = NGSTournamentRound_GetPrizeReferenceForPlace(GetNativeInstanceReference(), place);
		if (reference != IntPtr.Zero)
		{
			return new WELBELIXAward(reference);
		}
		return null;
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_RefreshStatusFromServer", CallingConvention = CallingConvention.Cdecl)]
	private static extern WELBELIXServerObject.ErrorCode NGSTournamentRound_RefreshStatusFromServer(IntPtr pTournamentRound);
	public WELBELIXServerObject.ErrorCode RefreshStatusFromServer()
	{
		// Returns the native ErrorCode unchanged, and nothing on the managed side is updated by
		// this call.
		return NGSTournamentRound_RefreshStatusFromServer(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetMyBracket", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentRound_GetMyBracket(IntPtr pTournamentRound);
	public WELBELIXTournamentBracket GetMyBracket()
	{
		// A zero pointer becomes null; otherwise each call wraps the pointer in a new bracket
		// object.
		IntPtr bracketPtr = NGSTournamentRound_GetMyBracket(GetNativeInstanceReference());
		//wrap it
		if(bracketPtr == IntPtr.Zero)
		{
			return null;
		}
		else
		{
			WELBELIXTournamentBracket bracket = new WELBELIXTournamentBracket(bracketPtr);
			return bracket;
		}
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetJoinStartDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournamentRound_GetJoinStartDateMS(IntPtr pTournamentRound);
	public long GetJoinStartDateMS()
	{
		// Dates come back as raw 64-bit values with no conversion, matching the tournament-level
		// date getters.
		return NGSTournamentRound_GetJoinStartDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetJoinEndDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournamentRound_GetJoinEndDateMS(IntPtr pTournamentRound);
	public long GetJoinEndDateMS()
	{
		return NGSTournamentRound_GetJoinEndDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetPlayStartDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournamentRound_GetPlayStartDateMS(IntPtr pTournamentRound);
	public long GetPlayStartDateMS()
	{
		return NGSTournamentRound_GetPlayStartDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetPlayEndDateMS", CallingConvention = CallingConvention.Cdecl)]
	private static extern long NGSTournamentRound_GetPlayEndDateMS(IntPtr pTournamentRound);
	public long GetPlayEndDateMS()
	{
		return NGSTournamentRound_GetPlayEndDateMS(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetMinNumParticipants", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentRound_GetMinNumParticipants(IntPtr pTournamentRound);
	public int GetMinNumParticipants()
	{
		// The participant limits are read straight from native on every call and nothing is
		// cached, so they reflect the native object's current state.
		return NGSTournamentRound_GetMinNumParticipants(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_GetMaxNumParticipants", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentRound_GetMaxNumParticipants(IntPtr pTournamentRound);
	public int GetMaxNumParticipants()
	{
		return NGSTournamentRound_GetMaxNumParticipants(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_IsParticipating", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSTournamentRound_IsParticipating(IntPtr pTournamentRound);
	public bool IsParticipating()
	{
		// Both flags are fetched from native on each call and marshalled from the native return
		// value to bool.
		return NGSTournamentRound_IsParticipating(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentRound_IsExpired", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSTournamentRound_IsExpired(IntPtr pTournamentRound);
	public bool IsExpired()
	{
		return NGSTournamentRound_IsExpired(GetNativeInstanceReference());
	}

    /// <summary>
    /// These attribute readers are private, unlike the public ones on WELBELIXTournament.
    /// </summary>
    private WELBELIXAttribute.ErrorCode GetStringAttributeValue(string attributeName, ref string outValue, string collectionName)
    {
        // Forwards to the round-level native reader with the same arguments. outValue receives the
        // result by reference, and the ErrorCode reports the outcome.
        return NGSTournamentRound_GetStringAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

    private WELBELIXAttribute.ErrorCode GetIntegerAttributeValue(string attributeName, ref long outValue, string collectionName)
    {
        // Signed 64-bit variant, filled through the ref long slot.
        return NGSTournamentRound_GetIntegerAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

    private WELBELIXAttribute.ErrorCode GetUIntegerAttributeValue(string attributeName, ref ulong outValue, string collectionName)
    {
        // Unsigned 64-bit variant, filled through the ref ulong slot.
        return NGSTournamentRound_GetUIntegerAttributeValue(GetNativeInstanceReference(), attributeName, ref outValue, collectionName);
    }

	/// <summary>
	/// Library name used by every import in this class.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";
}
