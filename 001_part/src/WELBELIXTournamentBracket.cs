using System;
using System.Runtime.InteropServices;

/// <summary>
/// Report the state of a tournament bracket, as retrieved from the server.
/// A bracket is a specific instance of a round and contains a list of its participants with their
/// score and their ranking.
/// </summary>
public class WELBELIXTournamentBracket : WELBELIXServerObject
{
	/// <summary>
	/// Every binding in this class resolves against this native library name, so it has to match
	/// the plugin that ships with the build.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";
    [DllImport( m_ExternalFileName )]
    private static extern string NGSTournamentBracket_GetIdentifier( IntPtr pTournamentBracket );
    [DllImport( m_ExternalFileName )]
    private static extern IntPtr NGSTournamentBracket_GetParentRound( IntPtr pTournamentBracket );
    [DllImport( m_ExternalFileName )]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentBracket_GetStringAttributeValue( IntPtr pTournamentBracket, string attributeName, ref string outValue, string collectionName );
    [DllImport( m_ExternalFileName )]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentBracket_GetIntegerAttributeValue( IntPtr pTournamentBracket, string attributeName, ref long outValue, string collectionName );
    [DllImport( m_ExternalFileName )]
    private static extern WELBELIXAttribute.ErrorCode NGSTournamentBracket_GetUIntegerAttributeValue( IntPtr pTournamentBracket, string attributeName, ref ulong outValue, string collectionName );
    [DllImport( m_ExternalFileName )]
    private static extern int NGSTournamentBracket_GetMinNumParticipants( IntPtr pTournamentBracket );
    [DllImport( m_ExternalFileName )]
    private static extern int NGSTournamentBracket_GetMaxNumParticipants( IntPtr pTournamentBracket );
    [DllImport( m_ExternalFileName )]
    private static extern int NGSTournamentBracket_GetNumParticipants( IntPtr pTournamentBracket );
    [DllImport( m_ExternalFileName )]
    private static extern IntPtr NGSTournamentBracket_GetParticipantByRank( IntPtr pTournamentBracket, int rank );
    [DllImport( m_ExternalFileName )]
    private static extern bool NGSTournamentBracket_GetScoreByRank( IntPtr pTournamentBracket, int rank, ref long outScore );
    [DllImport( m_ExternalFileName )]
    private static extern int NGSTournamentBracket_GetRankOfParticipant( IntPtr pTournamentBracket, IntPtr pParticipant );
    [DllImport( m_ExternalFileName )]
    private static extern bool NGSTournamentBracket_GetScoreOfParticipant( IntPtr pTournamentBracket, IntPtr pParticipant, ref long outScore );
    [DllImport( m_ExternalFileName )]
    private static extern bool NGSTournamentBracket_GetRankAndScoreOfParticipant( IntPtr pTournamentBracket, IntPtr pParticipant, ref int outRank, ref long outScore );
    /// <summary>
    /// Submission goes through the native library and hands back its ErrorCode unchanged; nothing
    /// here checks the score first.
    /// </summary>
    [DllImport( m_ExternalFileName )]
    private static extern ErrorCode NGSTournamentBracket_SubmitScoreToServer( IntPtr pTournamentBracket, long score );
    /// <summary>
    /// The second parameter is declared as a long named score, while GetPrizeForRank passes an int
    /// rank, which is widened on the call.
    /// </summary>
    [DllImport( m_ExternalFileName )]
    private static extern bool NGSTournamentBracket_GetPrizeForRank( IntPtr pTournamentBracket, long score );

    /// <summary>
    /// The native pointer is stored by the base class, and every call in this class reads it back
    /// with GetNativeInstanceReference.
    /// </summary>
    public WELBELIXTournamentBracket( IntPtr pInstance ) : base( pInstance ) { }

    /// <summary>
    /// Retrieves the parent round for this bracket
    /// </summary>
    public WELBELIXTournamentRound GetParentRound()
    {
        // A new wrapper is built on every call, even when the native side returns the same round
        // pointer, so two results should not be compared by reference.
        return new WELBELIXTournamentRound( NGSTournamentBracket_GetParentRound( GetNativeInstanceReference() ) );
    }

    // GetStringAttributeValue
    private WELBELIXAttribute.ErrorCode GetStringAttributeValue( string attributeName, ref string outValue, string collectionName )
    {
        // The string binding marshals outValue by ref with the default string marshalling, unlike
        // WELBELIXUser, which reads strings through a caller-sized StringBuilder.
        return NGSTournamentBracket_GetStringAttributeValue( GetNativeInstanceReference(), attributeName, ref outValue, collectionName );
    }
    // GetIntegerAttributeValue
    private WELBELIXAttribute.ErrorCode GetIntegerAttributeValue( string attributeName, ref long outValue, string collectionName )
    {
        return NGSTournamentBracket_GetIntegerAttributeValue( GetNativeInstanceReference(), attributeName, ref outValue, collectionName );
    }
    // GetUIntegerAttributeValue
    private WELBELIXAttribute.ErrorCode GetUIntegerAttributeValue( string attributeName, ref ulong outValue, string collectionName )
    {
        return NGSTournamentBracket_GetUIntegerAttributeValue( GetNativeInstanceReference(), attributeName, ref outValue, collectionName );
    }

    /// <summary>
    /// Get the number of participants in this bracket. 
    /// Note that this number might differ from the max number of participants that the bracket was initialized with.
    /// </summary>
    /// <returns></returns>
    public int GetNumParticipants()
    {
        return NGSTournamentBracket_GetNumParticipants( GetNativeInstanceReference() );
    }

    /// <summary>
    /// Get the minimum number of players requested for creation of this bracket. 
    /// </summary>
    public int GetMinNumParticipants()
    {
        return NGSTournamentBracket_GetMinNumParticipants( GetNativeInstanceReference() );
    }

    /// <summary>
    /// Get the maximum number of players requested for creation of this bracket. 
    /// </summary>
    public int GetMaxNumParticipants()
    {
        return NGSTournamentBracket_GetMaxNumParticipants( GetNativeInstanceReference() );
    }

    /// <summary>
    /// Returns the shared LocalUser instance when the rank belongs to the local player, a fresh
    /// WELBELIXRemoteUser for anyone else, and null when the rank has no participant.
    /// </summary>
    public WELBELIXUser GetParticipantByRank( int rank )
    {
        IntPtr pIntPtr = NGSTournamentBracket_GetParticipantByRank( GetNativeInstanceReference(), rank );

        // return null if no user exists for this rank for some reason
        if ( pIntPtr == IntPtr.Zero )
        {
            return null;
        }

        // Pointers are compared so that the local player comes back as the single WELBELIX.LocalUser
        // object rather than as a second wrapper around the same native user. Code that checks for
        // the local player by reference depends on this.
        if ( WELBELIX.LocalUser.GetNativeInstanceReference() == pIntPtr )
        {
            return WELBELIX.LocalUser;
        }

        // A new wrapper is built on every call, so asking for the same remote rank twice gives two
        // distinct objects.
        return new WELBELIXRemoteUser( pIntPtr );
    }

    /// <summary>
    /// Retrieves the score achieved by a participant of this bracket given its rank within the bracket.
    /// This function starts ranking at 1, ie the one with the highest score would be rank 1.
    /// </summary>
    /// <returns></returns>
    public bool GetScoreByRank( int rank, ref long outScore )
    {
        // The return value reports whether the rank exists; outScore is only meaningful when it is
        // true.
        return NGSTournamentBracket_GetScoreByRank( GetNativeInstanceReference(), rank, ref outScore );
    }

    /// <summary>
    /// Returns the rank of the participant within this bracket. This method returns -1 if the participant is not part of 
    /// this bracket.
    /// This function starts ranking at 1, ie the one with the highest score would be rank 1. 
    /// </summary>
    public int GetRankOfParticipant( WELBELIXUser pParticipant )
    {
        // pParticipant is dereferenced before the call, so passing null throws here instead of
        // returning -1.
        return NGSTournamentBracket_GetRankOfParticipant( GetNativeInstanceReference(), pParticipant.GetNativeInstanceReference() );
    }

    /// <summary>
    /// Retrieves the score of the participant. Returns false if the participant is not part of the bracket.
    /// </summary>
    /// <returns></returns>
    public bool GetScoreOfParticipant( WELBELIXUser pParticipant, ref long outScore )
    {
        // pParticipant is dereferenced before the native call, so a null participant throws
        // instead of returning false.
        return NGSTournamentBracket_GetScoreOfParticipant( GetNativeInstanceReference(), pParticipant.GetNativeInstanceReference(), ref outScore );
    }

    /// <summary>
    /// Retrieves both the rank and the score of the participant within this bracket. It returns false if the participant is not part of this bracket.
    /// </summary>
    /// <returns></returns>
    public bool GetRankAndScoreOfParticipant( WELBELIXUser pParticipant, ref int outRank, ref long outScore )
    {
        // Both outputs come from one native call, which saves a second lookup compared with
        // calling GetRankOfParticipant and GetScoreOfParticipant. They are only meaningful when it
        // returns true.
        return NGSTournamentBracket_GetRankAndScoreOfParticipant( GetNativeInstanceReference(), pParticipant.GetNativeInstanceReference(), ref outRank, ref outScore );
    }

    /// <summary>
    /// Submit a score to the server for this tournament bracket.
    /// </summary>
    /// <param name="score">The score to submit</param>
    public ErrorCode SubmitScoreToServer( long score )
    {
        return NGSTournamentBracket_SubmitScoreToServer( GetNativeInstanceReference(), score );
    }

    /// <summary>
    /// Get the prize that is in place at the requested rank. Returns false if there is no prize for this rank.
    /// </summary>
    public bool GetPrizeForRank( int rank )
    {
        // Only a yes or no comes back; the details of the prize are not returned through this
        // wrapper.
        return NGSTournamentBracket_GetPrizeForRank( GetNativeInstanceReference(), rank );
    }
}
