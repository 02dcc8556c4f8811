// Stands in for the GameSpy SDK's Gamespy.CloudStorage namespace: a record table of the game
// (GameDataTable) and a cloud file (CloudFile), whose requests the caller polls until they read
// Complete (see Backend.cs), then reads Result and the request's answer.
using System.Collections.Generic;
using UnityEngine;
using Gamespy.Auth;
using Gamespy.Common;
using Gamespy.Net;

namespace Gamespy.CloudStorage
{
	public enum PollSearchesRequestState
	{
		SearchRequestPending,
		WaitingForUpdate,
		UpdateReceived,
	}

	public class GameDataTable
	{
		readonly AuthSecurityToken token;
		readonly string tableName;
		readonly Requests requests = new Requests();

		bool polling;
		float nextPoll;
		Dictionary<int, string> pollSeen;
		List<Record> pollChanged;

		public GameDataTable(AuthSecurityToken token, string tableName)
		{
			this.token = token;
			this.tableName = tableName;
		}

		/// <summary>How the last request that was answered ended.</summary>
		public Result Result { get; private set; }
		public string ResultMessage { get; private set; }
		public int CreateRecord_RecordId { get; private set; }
		public List<Record> Search_Records { get; private set; }
		public List<Record> GetMyRecords_Records { get; private set; }
		public int GetRecordCount_Count { get; private set; }
		/// <summary>The record read and locked, or null when the owner has none.</summary>
		public Record ReadAndLock_Record { get; private set; }

		RequestState Answer(bool done)
		{
			return done ? RequestState.Complete : RequestState.Processing;
		}

		void Ended(Result result, string message)
		{
			Result = result;
			ResultMessage = message;
		}

		static List<Record> Records(List<SakeServer.Found> found)
		{
			List<Record> list = new List<Record>();
			foreach (SakeServer.Found f in found)
				list.Add(new Record(f.Fields));
			return list;
		}

		public RequestState CreateRecord(Record record)
		{
			List<Field> fields = record == null ? null : record.Fields;
			return Answer(requests.Poll("CreateRecord", () =>
			{
				int id;
				string message;
				Result result = SakeServer.Create(token, tableName, fields, out id, out message);
				CreateRecord_RecordId = id;
				Ended(result, message);
			}));
		}

		public RequestState UpdateRecord(int recordId, Record record)
		{
			List<Field> fields = record == null ? null : record.Fields;
			return Answer(requests.Poll("UpdateRecord", () =>
			{
				string message;
				Result result = SakeServer.Update(token, tableName, recordId, fields, false, out message);
				Ended(result, message);
			}));
		}

		public RequestState DeleteRecord(int recordId)
		{
			return Answer(requests.Poll("DeleteRecord", () =>
			{
				string message;
				Result result = SakeServer.Delete(token, tableName, recordId, out message);
				Ended(result, message);
			}));
		}

		/// <summary>One page of the records that pass the filter, in the sort's order; null owner ids means any owner.</summary>
		public RequestState Search(string[] fieldNames, string filter, string sort, int[] ownerIds, int recordsPerPage, int pageNumber)
		{
			return Answer(requests.Poll("Search", () =>
			{
				List<SakeServer.Found> found;
				string message;
				Result result = SakeServer.Search(token, tableName, fieldNames, filter, sort, ownerIds, recordsPerPage, pageNumber, out found, out message);
				Search_Records = Records(found);
				Ended(result, message);
			}));
		}

		/// <summary>The signed-in player's own records.</summary>
		public RequestState GetMyRecords(string[] fieldNames)
		{
			int[] mine = token == null ? null : new int[] { token.ProfileId };
			return Answer(requests.Poll("GetMyRecords", () =>
			{
				List<SakeServer.Found> found;
				string message;
				Result result = SakeServer.Search(token, tableName, fieldNames, null, null, mine, 0, 1, out found, out message);
				GetMyRecords_Records = Records(found);
				Ended(result, message);
			}));
		}

		public RequestState GetRecordCount(string filter)
		{
			return Answer(requests.Poll("GetRecordCount", () =>
			{
				int count;
				string message;
				Result result = SakeServer.Count(token, tableName, filter, out count, out message);
				GetRecordCount_Count = count;
				Ended(result, message);
			}));
		}

		/// <summary>Reads the first record of the owner and locks it for this player until UpdateAndUnlockRecord.</summary>
		public RequestState ReadAndLockRecord(int ownerId)
		{
			return Answer(requests.Poll("ReadAndLockRecord", () =>
			{
				List<Field> fields;
				string message;
				Result result = SakeServer.ReadAndLock(token, tableName, ownerId, out fields, out message);
				ReadAndLock_Record = fields == null ? null : new Record(fields);
				Ended(result, message);
			}));
		}

		public RequestState UpdateAndUnlockRecord(int recordId, Record record)
		{
			List<Field> fields = record == null ? null : record.Fields;
			return Answer(requests.Poll("UpdateAndUnlockRecord", () =>
			{
				string message;
				Result result = SakeServer.Update(token, tableName, recordId, fields, true, out message);
				Ended(result, message);
			}));
		}

		/// <summary>
		/// Watches the records of the owners: the first answer notes them as they are, and from then on a
		/// search every interval seconds reports the records that are new or changed since
		/// (UpdateReceived, with them in Search_Records). Called every frame until StopPollSearches.
		/// </summary>
		public PollSearchesRequestState PollSearches(List<string> fieldNames, int[] profileIds, int interval)
		{
			if (polling && Time.realtimeSinceStartup < nextPoll)
				return PollSearchesRequestState.WaitingForUpdate;
			bool done = requests.Poll("PollSearches", () =>
			{
				pollChanged = null;
				List<SakeServer.Found> found;
				string message;
				Result result = SakeServer.Search(token, tableName, fieldNames, null, null, profileIds, 0, 1, out found, out message);
				Ended(result, message);
				if (result != Result.NoError)
					return;
				Dictionary<int, string> seen = new Dictionary<int, string>();
				List<SakeServer.Found> fresh = new List<SakeServer.Found>();
				foreach (SakeServer.Found f in found)
				{
					string before;
					if (pollSeen != null && (!pollSeen.TryGetValue(f.RecordId, out before) || before != f.Stamp))
						fresh.Add(f);
					seen[f.RecordId] = f.Stamp;
				}
				pollSeen = seen;
				pollChanged = Records(fresh);
			});
			if (!done)
				return polling ? PollSearchesRequestState.WaitingForUpdate : PollSearchesRequestState.SearchRequestPending;
			polling = true;
			nextPoll = Time.realtimeSinceStartup + interval;
			if (pollChanged == null || pollChanged.Count == 0)
				return PollSearchesRequestState.WaitingForUpdate;
			Search_Records = pollChanged;
			return PollSearchesRequestState.UpdateReceived;
		}

		public void StopPollSearches()
		{
			requests.Cancel("PollSearches");
			polling = false;
			pollSeen = null;
		}
	}

	public class CloudFile
	{
		readonly AuthSecurityToken token;
		readonly byte[] data;
		readonly string fileId;
		readonly Requests requests = new Requests();

		/// <summary>A file to upload.</summary>
		public CloudFile(AuthSecurityToken token, byte[] data)
		{
			this.token = token;
			this.data = data;
		}

		/// <summary>A file to download, by the id its upload got.</summary>
		public CloudFile(AuthSecurityToken token, string fileId)
		{
			this.token = token;
			this.fileId = fileId;
		}

		public Result Result { get; private set; }
		public string ResultMessage { get; private set; }
		public string Upload_FileId { get; private set; }
		public byte[] Download_FileData { get; private set; }

		public RequestState Upload()
		{
			bool done = requests.Poll("Upload", () =>
			{
				string id, message;
				Result = FileServer.Upload(token, data, out id, out message);
				Upload_FileId = id;
				ResultMessage = message;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}

		public RequestState Download()
		{
			bool done = requests.Poll("Download", () =>
			{
				byte[] bytes;
				string message;
				Result = FileServer.Download(token, fileId, out bytes, out message);
				Download_FileData = bytes;
				ResultMessage = message;
			});
			return done ? RequestState.Complete : RequestState.Processing;
		}
	}
}
