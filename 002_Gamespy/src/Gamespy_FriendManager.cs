using System;
using System.Collections.Generic;

/// <summary>
/// The player's GameSpy friends, kept in the Pending_Approval table: a friend request is a record
/// the asking player owns, with the asked player's id in friendid; accept turns 'true' when the
/// asked player approves, and block turns 'true' when they refuse.
/// </summary>
public class Gamespy_FriendManager
{
	private static Gamespy_FriendManager instance;

	/// <summary>
	/// Set while this player is the one inviting friends to a co-op game.
	/// </summary>
	public bool isAInvitor = false;

	/// <summary>
	/// The friends a co-op invitation is for.
	/// </summary>
	public List<Gamespy_Friend> InviteFriendsList = new List<Gamespy_Friend>();

	private List<Gamespy_Friend> friends = new List<Gamespy_Friend>();
	private List<Gamespy_Friend> pendingFriends = new List<Gamespy_Friend>();

	/// <summary>
	/// The records of the requests under way, one entry a request (0 for a request about no record).
	/// </summary>
	private List<int> busyRecords = new List<int>();

	public static Gamespy_FriendManager Instance
	{
		get
		{
			if (instance == null) instance = new Gamespy_FriendManager();
			return instance;
		}
	}

	private static string TableName
	{
		get { return Gamespy_PendingApprovalManager.PendingApprovalTableName; }
	}

	private static int MyProfileId
	{
		get { return Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId; }
	}

	/// <summary>
	/// The friends LoadFriendsData2 found last.
	/// </summary>
	public List<Gamespy_Friend> GetFriends()
	{
		return friends;
	}

	/// <summary>
	/// The players asking this one to be friends, as CheckPendingApproval found them, less those
	/// already answered.
	/// </summary>
	public List<Gamespy_Friend> GetPendingFriends()
	{
		return pendingFriends;
	}

	public bool IsAFriend(string uniqueNick)
	{
		return friends.Exists(f => f.uniqueNick == uniqueNick);
	}

	/// <summary>
	/// Whether a request about the friend's record is under way; with no friend, whether any request is.
	/// </summary>
	public bool IsBusy(Gamespy_Friend friend)
	{
		if (friend == null)
		{
			return busyRecords.Count > 0;
		}
		return busyRecords.Contains(friend.recordId);
	}

	public void RemovePendingFriend(Gamespy_Friend friend)
	{
		pendingFriends.Remove(friend);
	}

	/// <summary>
	/// Looks for players asking this one to be friends (at most once a minute, see
	/// Gamespy_PendingApprovalManager) and keeps them as the pending friends.
	/// </summary>
	public void CheckPendingApproval(Gamespy_PendingApprovalManager.OnCheckPendingApprovalCompelete onComplete)
	{
		Gamespy_PendingApprovalManager.Instance.CheckForPendingApproval(delegate()
		{
			Gamespy_PendingApprovalManager.Instance.GetFriendsList(delegate(List<Gamespy_Friend> list)
			{
				pendingFriends = list;
			});
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void ApproveFriend(int recordId, Action<bool> onDone)
	{
		Answer(recordId, Gamespy_PendingApprovalManager.Pending_Approval_Fields.accept.ToString(), onDone);
	}

	public void RefuseFriend(int recordId, Action<bool> onDone)
	{
		Answer(recordId, Gamespy_PendingApprovalManager.Pending_Approval_Fields.block.ToString(), onDone);
	}

	/// <summary>
	/// Sets the request's accept or block to 'true'.
	/// </summary>
	private void Answer(int recordId, string fieldName, Action<bool> onDone)
	{
		GripField field = Text(fieldName, "true");
		Started(recordId);
		GripNetwork.UpdateRecord(TableName, recordId, new GripField[] { field }, delegate(GripNetwork.Result result)
		{
			Ended(recordId);
			if (onDone != null)
			{
				onDone(result == GripNetwork.Result.Success);
			}
		});
	}

	/// <summary>
	/// Asks the player with the profile id and nick to be friends; onDone tells whether the request
	/// was stored.
	/// </summary>
	public void AddFriend2(string nick, int profileId, string email, Action<bool> onDone)
	{
		GripField friendId = new GripField();
		friendId.mName = Gamespy_PendingApprovalManager.Pending_Approval_Fields.friendid.ToString();
		friendId.mType = GripField.GripFieldType.Int;
		friendId.mInt = profileId;

		GripField[] fields = {
			Text(Gamespy_PendingApprovalManager.Pending_Approval_Fields.uniquenick.ToString(), Gamespy_Authenticate.UniqueNick),
			friendId,
			Text(Gamespy_PendingApprovalManager.Pending_Approval_Fields.friendUniqueNick.ToString(), nick),
			Text(Gamespy_PendingApprovalManager.Pending_Approval_Fields.accept.ToString(), "false"),
			Text(Gamespy_PendingApprovalManager.Pending_Approval_Fields.block.ToString(), "false") };

		Started(0);
		GripNetwork.CreateRecord(TableName, fields, delegate(GripNetwork.Result result, int recordId)
		{
			Ended(0);
			if (onDone != null)
			{
				onDone(result == GripNetwork.Result.Success);
			}
		});
	}

	/// <summary>
	/// Looks for a request between the two players, either way; onDone gets true when there is none.
	/// </summary>
	public void CheckFriendRequest(int profileId, int myProfileId, Action<bool> onDone)
	{
		string filter = "(ownerid = '" + myProfileId + "' AND friendid = '" + profileId + "') OR (ownerid = '" + profileId + "' AND friendid = '" + myProfileId + "')";
		string[] fieldNames = { Gamespy_PendingApprovalManager.Pending_Approval_Fields.recordid.ToString() };

		Started(0);
		GripNetwork.SearchRecords(TableName, fieldNames, filter, null, null, 1, 1, delegate(GripNetwork.Result result, GripField[,] data)
		{
			Ended(0);
			if (onDone != null)
			{
				onDone(result != GripNetwork.Result.Success || data.GetLength(0) == 0);
			}
		});
	}

	/// <summary>
	/// Finds the player's friends: the approved requests this player made or was asked, then the
	/// friends' e-mails from the Global_Records table. onDone tells whether the friends were found.
	/// </summary>
	public void LoadFriendsData2(Action<bool> onDone)
	{
		int me = MyProfileId;
		string filter = "accept = 'true' AND block = 'false' AND (ownerid = '" + me + "' OR friendid = '" + me + "')";
		string[] fieldNames = {
			Gamespy_PendingApprovalManager.Pending_Approval_Fields.recordid.ToString(),
			Gamespy_PendingApprovalManager.Pending_Approval_Fields.ownerid.ToString(),
			Gamespy_PendingApprovalManager.Pending_Approval_Fields.uniquenick.ToString(),
			Gamespy_PendingApprovalManager.Pending_Approval_Fields.friendid.ToString(),
			Gamespy_PendingApprovalManager.Pending_Approval_Fields.friendUniqueNick.ToString() };

		Started(0);
		GripNetwork.SearchRecords(TableName, fieldNames, filter, null, null, 100, 1, delegate(GripNetwork.Result result, GripField[,] data)
		{
			if (result == GripNetwork.Result.RecordNotFound)
			{
				friends = new List<Gamespy_Friend>();
				Ended(0);
				if (onDone != null) onDone(true);
				return;
			}
			if (result != GripNetwork.Result.Success)
			{
				Ended(0);
				if (onDone != null) onDone(false);
				return;
			}

			List<Gamespy_Friend> found = new List<Gamespy_Friend>();
			for (int i = 0; i < data.GetLength(0); i++)
			{
				int recordId = data[i, 0].mInt.Value;
				// The friend is the other player of the request.
				if (data[i, 1].mInt.Value == me)
				{
					found.Add(new Gamespy_Friend(true, null, data[i, 3].mInt.Value, data[i, 4].mString, recordId));
				}
				else
				{
					found.Add(new Gamespy_Friend(true, null, data[i, 1].mInt.Value, data[i, 2].mString, recordId));
				}
			}
			LoadEmails(found, onDone);
		});
	}

	private void LoadEmails(List<Gamespy_Friend> found, Action<bool> onDone)
	{
		List<string> terms = new List<string>();
		foreach (Gamespy_Friend friend in found)
		{
			terms.Add(Gamespy_Authenticate.Global_Record_Fields.ownerid + " = '" + friend.profileId + "'");
		}
		string[] fieldNames = { Gamespy_Authenticate.Global_Record_Fields.ownerid.ToString(), Gamespy_Authenticate.Global_Record_Fields.email.ToString() };

		GripNetwork.SearchRecords(Gamespy_Authenticate.Global_Records_TableName, fieldNames, string.Join(" OR ", terms.ToArray()), null, null, 100, 1, delegate(GripNetwork.Result result, GripField[,] data)
		{
			if (result == GripNetwork.Result.Success)
			{
				for (int i = 0; i < data.GetLength(0); i++)
				{
					foreach (Gamespy_Friend friend in found)
					{
						if (friend.profileId == data[i, 0].mInt.Value)
						{
							friend.email = data[i, 1].mString;
						}
					}
				}
			}
			// A friend whose e-mail wasn't found is still a friend.
			friends = found;
			Ended(0);
			if (onDone != null) onDone(true);
		});
	}

	private static GripField Text(string name, string value)
	{
		GripField field = new GripField();
		field.mName = name;
		field.mType = GripField.GripFieldType.AsciiString;
		field.mString = value;
		return field;
	}

	private void Started(int recordId)
	{
		busyRecords.Add(recordId);
	}

	private void Ended(int recordId)
	{
		busyRecords.Remove(recordId);
	}
}
