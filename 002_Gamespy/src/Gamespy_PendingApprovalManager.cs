using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to Query all Accounts current Profile Id for Pending Approvals.
/// </summary>

public class Gamespy_PendingApprovalManager
{
	//
	// Private Fields
	//

	public const string PendingApprovalTableName = "Pending_Approval";

	/// <summary>
	/// Number of fields requested in the search, used to validate the returned data.
	/// </summary>
	private int FieldCount = 0;

	/// <summary>
	/// The instance.
	/// </summary>
	private static Gamespy_PendingApprovalManager instance;

	//
	// Delegates
	//

	/// <summary>
	/// The call back handle.
	/// </summary>
	private OnCheckPendingApprovalCompelete callBackHandle;

	/// <summary>
	/// The on friends list retrieved handle.
	/// </summary>
	private OnFriendsListRetrieved onFriendsListRetrievedHandle;

	/// <summary>
	/// The friends look up table.
	/// </summary>
	private Hashtable friendsLookUpTable;

	//
	// Enumerations
	//
	
	public enum Pending_Approval_Fields
	{
		/// <summary>
		/// The search requests the columns in this enum's order, and OnSearchComplete uses each
		/// member's ordinal as its column index, so members must not be reordered or inserted
		/// without changing fieldNames to match.
		/// </summary>
		recordid,
		ownerid,
		uniquenick,
		friendid,
		friendUniqueNick,
		accept,
		block
	}

	//
	// Properties
	//

	/// <summary>
	/// Gets the instance of this singleton.
	/// </summary>
	/// <value>The instance.</value>
	public static Gamespy_PendingApprovalManager Instance
	{
		get
		{
			if (instance == null) instance = new Gamespy_PendingApprovalManager();
			return instance;
		}
	}

	/// <summary>
	/// The time of the last poll; a minute before the start at first, so the first call goes on.
	/// </summary>
	private static float timeSinceLastPoll = -60.0f;

	//
	// Methods
	//

	/// <summary>
	/// Checks for pending friend request's & pending user's accepted request whom are asking for authorization to view this account information.
	/// Comes with callback delegate.
	/// </summary>
	/// <param name="onComplete">The on complete callback.</param>
	public void CheckForPendingApproval (OnCheckPendingApprovalCompelete onComplete)
	{
		// short circuit network call?
		if (iPhoneSettings.internetReachability == iPhoneNetworkReachability.NotReachable) {
			onComplete();
			return;
		}

		// For example, last poll at 100 s: a call at 130 s returns here without invoking
		// onComplete, and a call at 160 s goes on.
		if (Time.realtimeSinceStartup - timeSinceLastPoll < 60.0f) {
			// already checked less than a minute ago.
			return;
		}

		// Stamped before authentication, so a failed login or search still holds off the next poll
		// for a minute.
		timeSinceLastPoll = Time.realtimeSinceStartup;
		// Only the latest callback is kept; an earlier one still waiting is replaced.
		callBackHandle = onComplete;
		Gamespy_Authenticate.Instance.Authenticate(OnLoginSuccess);
	}
	
	
	/// <summary>
	/// Calling the GripNetwork.SearchRecords method while querying Accounts profileId's.
	/// Looking for pending user requests and authorized users.
	/// </summary>
	private void OnLoginSuccess ()
	{
		if (friendsLookUpTable == null) {
			friendsLookUpTable = new Hashtable();
		} else {
			// Previous results are dropped before every search, so a failed search leaves the
			// table empty.
			friendsLookUpTable.Clear();
		}
		
		// Prepare search parameters for .SearchRecords() call
		string filter = Pending_Approval_Fields.friendid.ToString() + " = '" + Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId + "' AND accept = 'false' AND block = 'false'";
		string[] fieldNames = { 
			Pending_Approval_Fields.recordid.ToString(), 
			Pending_Approval_Fields.ownerid.ToString(), 
			Pending_Approval_Fields.uniquenick.ToString(), 
			Pending_Approval_Fields.friendid.ToString(), 
			Pending_Approval_Fields.friendUniqueNick.ToString(),
		    Pending_Approval_Fields.accept.ToString(),
		    Pending_Approval_Fields.block.ToString() };
		
		// Compared with the returned column count to reject data of the wrong shape.
		FieldCount = fieldNames.Length;
		
		GripNetwork.SearchRecords(PendingApprovalTableName, fieldNames, filter, null, null, 100, 1, OnSearchComplete);
	}
	/// <summary>
	/// Callback registered for SearchRecords.
	/// Stores the data only if the result is .Success and the returned field count matches the requested fields.
	/// Always invokes the pending approval callback afterwards.
	/// </summary>
	/// <param name="result">The search result.</param>
	/// <param name="data">The returned records.</param>
	private void OnSearchComplete (GripNetwork.Result result, GripField[,] data)
	{
		if (result == GripNetwork.Result.Success && data.GetLength(0) > 0 && data.GetLength(1) == FieldCount) {
			// Copy data to local program memory
			int numRecords = data.GetLength(0);
			for (int i = 0; i < numRecords; ++i) {
				string uniqueNick = data[i, (int)Pending_Approval_Fields.uniquenick].mString;
				Gamespy_Friend newFriend = new Gamespy_Friend(false, null, data[i, (int)Pending_Approval_Fields.ownerid].mInt.Value, uniqueNick, data[i, (int)Pending_Approval_Fields.recordid].mInt.Value);
				// Keyed by uniquenick, so a later record with the same nick replaces an earlier
				// one.
				friendsLookUpTable[uniqueNick] = newFriend;
			}
		}
		
		// Invoked whether or not the search succeeded or returned rows.
		if (callBackHandle != null) {
			callBackHandle();
		}
	}
	
	/// <summary>
	/// Register the GetFriendsList Callback and returns the stored friends list.
	/// </summary>
	/// <param name="callBack">Call back.</param>
	public void GetFriendsList (OnFriendsListRetrieved callBack)
	{
		onFriendsListRetrievedHandle = callBack;
		ReturnFriendsList();
	}
	
	/// <summary>
	/// If nothing is stored return an empty list
	/// Places all stored elements in list and calls the OnFriendsListRetrieved Callback with data as parameter.
	/// </summary>
	private void ReturnFriendsList ()
	{
		List<Gamespy_Friend> friendsList = new List<Gamespy_Friend>();
		
		if (friendsLookUpTable != null) {
			foreach (DictionaryEntry pair in friendsLookUpTable) {
				Gamespy_Friend data = pair.Value as Gamespy_Friend;
				if (data != null) {
					friendsList.Add(data);
				}
			}
		}
		
		onFriendsListRetrievedHandle(friendsList);
		// Cleared after the call, so each registered callback runs once.
		onFriendsListRetrievedHandle = null;
	}
	#region Callbacks
	
	/// <summary>
	/// Called on check pending approval compelete.
	/// </summary>
	public delegate void OnCheckPendingApprovalCompelete ();
	/// <summary>
	/// Called on GetFriendsList finished retrieving data.
	/// </summary>
	public delegate void OnFriendsListRetrieved (List<Gamespy_Friend> friendsList);
	#endregion
}
