/*
 * Handles the tournament lists of one local user through a native manager object that it creates,
 * queries and destroys. Create builds the native manager from the user's native handle, and
 * UpdateTournamentListFromServer makes the native server-update call. The available, completed and
 * current lists are each read as a count plus an index-based getter that returns a
 * WELBELIXTournament wrapper, or null for a zero pointer. The handle lives in the
 * WELBELIXServerObject base and is read through GetNativeInstanceReference, and the finalizer
 * calls the native destroy.
 */
using System;
using System.Runtime.InteropServices;

public class WELBELIXTournamentManager : WELBELIXServerObject
{
	public WELBELIXTournamentManager(IntPtr pInstance)
		: base(pInstance)
	{
	}

	/// <summary>
	/// Runs on the finalizer thread when the garbage collector reclaims the wrapper, releasing the
	/// native manager that Create obtained.
	/// </summary>
	~WELBELIXTournamentManager()
	{
		NGSTournamentManager_Destroy(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_Create", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentManager_Create(IntPtr pUser);
	public static WELBELIXTournamentManager Create(WELBELIXLocalUser pUser)
	{
		// Passes the user's native handle, so pUser must be non-null. The returned pointer is
		// wrapped as is.
		return new WELBELIXTournamentManager(NGSTournamentManager_Create(pUser.GetNativeInstanceReference()));
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_SetQualificationParameter", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSTournamentManager_SetQualificationParameter(IntPtr pTournamentManager, string paramName, string paramValue);
	public void SetQualificationParameter(string paramName, long paramValue)
	{
		// The long becomes decimal text through ToString before crossing to native. For example,
		// 1500 becomes "1500", and -3 becomes "-3" under a culture with the usual minus sign.
		NGSTournamentManager_SetQualificationParameter(GetNativeInstanceReference(), paramName, paramValue.ToString());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_Destroy", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSTournamentManager_Destroy(IntPtr pTournamentManager);

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_UpdateTournamentListFromServer", CallingConvention = CallingConvention.Cdecl)]
	private static extern ErrorCode NGSTournamentManager_UpdateTournamentListFromServer(IntPtr pTournamentManager);
	public ErrorCode UpdateTournamentListFromServer()
	{
		// Returns the native ErrorCode unchanged. The counts and getters below read whatever list
		// state the native manager holds at the time of the call.
		return NGSTournamentManager_UpdateTournamentListFromServer(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetNumAvailableTournaments", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentManager_GetNumAvailableTournaments(IntPtr pTournamentManager);
	public int GetNumAvailableTournaments()
	{
		return NGSTournamentManager_GetNumAvailableTournaments(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetAvailableTournament", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentManager_GetAvailableTournament(IntPtr pTournamentManager, int tournamentIndex);
	public WELBELIXTournament GetAvailableTournament(int tournamentIndex)
	{
		// tournamentIndex reaches native unchecked. A zero pointer becomes null, and any other
		// pointer gets a new wrapper on each call, so two calls with the same index give distinct
		// objects around the same pointer.
		IntPtr pTournament = NGSTournamentManager_GetAvailableTournament(GetNativeInstanceReference(), tournamentIndex);
		//wrap it
		if(pTournament == IntPtr.Zero)
		{
			return null;
		}
		else
		{
			WELBELIXTournament wrappedT = new WELBELIXTournament(pTournament);
			return wrappedT;
		}
	}
	
	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetNumCompletedTournaments", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentManager_GetNumCompletedTournaments(IntPtr pTournamentManager);
	public int GetNumCompletedTournaments()
	{
		return NGSTournamentManager_GetNumCompletedTournaments(GetNativeInstanceReference());
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetCompletedTournament", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentManager_GetCompletedTournament(IntPtr pTournamentManager, int tournamentIndex);
	public WELBELIXTournament GetCompletedTournament(int tournamentIndex)
	{
		// Same null-or-wrap handling as GetAvailableTournament, read from the completed list.
		IntPtr pTournament = NGSTournamentManager_GetCompletedTournament(GetNativeInstanceReference(), tournamentIndex);
		//wrap it
		if(pTournament == IntPtr.Zero)
		{
			return null;
		}
		else
		{
			WELBELIXTournament wrappedT = new WELBELIXTournament(pTournament);
			return wrappedT;
		}
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetNumCurrentTournaments", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSTournamentManager_GetNumCurrentTournaments(IntPtr pTournamentManager);
	public int GetNumCurrentTournaments()
	{
		return NGSTournamentManager_GetNumCurrentTournaments(GetNativeInstanceReference());
	}
	
	[DllImport(m_ExternalFileName, EntryPoint = "NGSTournamentManager_GetCurrentTournament", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSTournamentManager_GetCurrentTournament(IntPtr pTournamentManager, int tournamentIndex);
	public WELBELIXTournament GetCurrentTournament(int tournamentIndex)
	{
		// Same pattern again for the current list, and each call allocates a fresh
		// WELBELIXTournament.
		IntPtr pTournament = NGSTournamentManager_GetCurrentTournament(GetNativeInstanceReference(), tournamentIndex);
		//wrap it
		if(pTournament == IntPtr.Zero)
		{
			return null;
		}
		else
		{
			WELBELIXTournament wrappedT = new WELBELIXTournament(pTournament);
			return wrappedT;
		}
	}


	/// <summary>
	/// Library name used by every import in this class.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";

}
