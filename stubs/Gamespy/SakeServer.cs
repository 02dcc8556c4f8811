// Stands in for GameSpy's cloud-storage servers: the record tables of each game ("Sake"), where
// every record has an id and an owner (the profile that created it) besides its own typed fields,
// and the cloud files of each game, found again by the id the upload got.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gamespy.Auth;
using Gamespy.Common;

namespace Gamespy.Net
{
	internal static class SakeServer
	{
		internal const string RecordIdField = "recordid";
		internal const string OwnerIdField = "ownerid";
		static readonly TimeSpan LockTime = TimeSpan.FromMinutes(5);

		internal sealed class StoredField
		{
			public string Name;
			public FieldType Type;
			public string Text;
			public string Bytes;
		}

		internal sealed class StoredRecord
		{
			public int RecordId;
			public int OwnerId;
			public List<StoredField> Fields = new List<StoredField>();
			public int LockedBy;
			public long LockedUntil;
		}

		internal sealed class Table
		{
			public int NextId = 1;
			public List<StoredRecord> Records = new List<StoredRecord>();
		}

		/// <summary>A record as a search returns it: its id, the fields asked for, and a stamp of its whole content.</summary>
		internal sealed class Found
		{
			public int RecordId;
			public List<Field> Fields;
			public string Stamp;
		}

		static string FileOf(AuthSecurityToken token, string table)
		{
			return Path.Combine("sake", Backend.SafeName(token.GameName), Backend.SafeName(table) + ".json");
		}

		static bool Check(AuthSecurityToken token, string table, out Result result, out string message)
		{
			result = Result.NoError;
			message = "";
			if (token == null)
			{
				result = Result.NotAuthenticated;
				message = "The request was made without a security token; sign in first.";
			}
			else if (string.IsNullOrEmpty(table))
			{
				result = Result.InvalidParameters;
				message = "No table name was given.";
			}
			return result == Result.NoError;
		}

		static bool CheckFields(List<Field> fields, out string message)
		{
			message = "";
			if (fields == null)
			{
				message = "No fields were given.";
				return false;
			}
			foreach (Field f in fields)
			{
				if (f == null || string.IsNullOrEmpty(f.Name) || !Regex.IsMatch(f.Name, "^[A-Za-z_][A-Za-z0-9_]*$"))
					message = "A field has no valid name.";
				else if (IsSystemField(f.Name))
					message = "The field '" + f.Name + "' is kept by the server.";
				else if (f.Type == FieldType.intValue && !int.TryParse(f.ValueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
					message = "The field '" + f.Name + "' holds '" + f.ValueString + "', which is not an int.";
				if (message.Length > 0)
					return false;
			}
			return true;
		}

		static bool IsSystemField(string name)
		{
			return name.Equals(RecordIdField, StringComparison.OrdinalIgnoreCase) || name.Equals(OwnerIdField, StringComparison.OrdinalIgnoreCase);
		}

		static StoredField Store(Field f)
		{
			return new StoredField
			{
				Name = f.Name,
				Type = f.Type,
				Text = f.Type == FieldType.binaryDataValue ? null : f.ValueString,
				Bytes = f.Type == FieldType.binaryDataValue && f.ValueArray != null ? Convert.ToBase64String(f.ValueArray) : null,
			};
		}

		static Field Load(StoredField f)
		{
			if (f.Type == FieldType.binaryDataValue)
				return new Field(f.Name, f.Type, f.Bytes == null ? null : Convert.FromBase64String(f.Bytes));
			return new Field(f.Name, f.Type, f.Text);
		}

		/// <summary>The record's value of a field as text (binary data as hex), or null when it has none.</summary>
		static string Value(StoredRecord r, string name)
		{
			if (name.Equals(RecordIdField, StringComparison.OrdinalIgnoreCase))
				return r.RecordId.ToString(CultureInfo.InvariantCulture);
			if (name.Equals(OwnerIdField, StringComparison.OrdinalIgnoreCase))
				return r.OwnerId.ToString(CultureInfo.InvariantCulture);
			StoredField f = r.Fields.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			if (f == null)
				return null;
			return f.Type == FieldType.binaryDataValue ? (f.Bytes == null ? null : Convert.ToHexString(Convert.FromBase64String(f.Bytes))) : f.Text;
		}

		static List<Field> Fields(StoredRecord r, IList<string> names)
		{
			List<Field> list = new List<Field>();
			if (names == null || names.Count == 0)
			{
				list.Add(new Field(RecordIdField, FieldType.intValue, r.RecordId.ToString(CultureInfo.InvariantCulture)));
				list.Add(new Field(OwnerIdField, FieldType.intValue, r.OwnerId.ToString(CultureInfo.InvariantCulture)));
				list.AddRange(r.Fields.Select(Load));
				return list;
			}
			foreach (string name in names)
			{
				if (name == null)
					continue;
				if (IsSystemField(name))
				{
					list.Add(new Field(name, FieldType.intValue, Value(r, name)));
					continue;
				}
				StoredField f = r.Fields.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (f != null)
					list.Add(Load(f));
			}
			return list;
		}

		static bool LockedByOther(StoredRecord r, int profileId)
		{
			return r.LockedBy != 0 && r.LockedBy != profileId && r.LockedUntil > DateTime.UtcNow.Ticks;
		}

		internal static Result Create(AuthSecurityToken token, string table, List<Field> fields, out int recordId, out string message)
		{
			recordId = 0;
			Result result;
			if (!Check(token, table, out result, out message))
				return result;
			if (!CheckFields(fields, out message))
				return Result.InvalidParameters;
			recordId = Backend.Change<Table, int>(FileOf(token, table), t =>
			{
				StoredRecord r = new StoredRecord { RecordId = t.NextId++, OwnerId = token.ProfileId };
				foreach (Field f in fields)
				{
					r.Fields.RemoveAll(x => x.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase));
					r.Fields.Add(Store(f));
				}
				t.Records.Add(r);
				return r.RecordId;
			});
			return Result.NoError;
		}

		/// <summary>Sets the given fields of a record, leaving its others; unlock also ends the caller's lock on it.</summary>
		internal static Result Update(AuthSecurityToken token, string table, int recordId, List<Field> fields, bool unlock, out string message)
		{
			Result result;
			if (!Check(token, table, out result, out message))
				return result;
			if (!CheckFields(fields, out message))
				return Result.InvalidParameters;
			string detail = "";
			result = Backend.Change<Table, Result>(FileOf(token, table), t =>
			{
				StoredRecord r = t.Records.Find(x => x.RecordId == recordId);
				if (r == null)
				{
					detail = "No record " + recordId + " is in the table '" + table + "'.";
					return Result.RecordNotFound;
				}
				if (LockedByOther(r, token.ProfileId))
				{
					detail = "Record " + recordId + " is locked by another player.";
					return Result.RecordLocked;
				}
				foreach (Field f in fields)
				{
					r.Fields.RemoveAll(x => x.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase));
					r.Fields.Add(Store(f));
				}
				if (unlock)
				{
					r.LockedBy = 0;
					r.LockedUntil = 0;
				}
				return Result.NoError;
			});
			message = detail;
			return result;
		}

		internal static Result Delete(AuthSecurityToken token, string table, int recordId, out string message)
		{
			Result result;
			if (!Check(token, table, out result, out message))
				return result;
			string detail = "";
			result = Backend.Change<Table, Result>(FileOf(token, table), t =>
			{
				StoredRecord r = t.Records.Find(x => x.RecordId == recordId);
				if (r == null)
				{
					detail = "No record " + recordId + " is in the table '" + table + "'.";
					return Result.RecordNotFound;
				}
				if (r.OwnerId != token.ProfileId)
				{
					detail = "Record " + recordId + " belongs to another player.";
					return Result.NotRecordOwner;
				}
				if (LockedByOther(r, token.ProfileId))
				{
					detail = "Record " + recordId + " is locked by another player.";
					return Result.RecordLocked;
				}
				t.Records.Remove(r);
				return Result.NoError;
			});
			message = detail;
			return result;
		}

		/// <summary>
		/// The records that pass the filter (and belong to one of the owners, when owners are given),
		/// in the sort's order (by record id when it gives none), one page of them (every one when
		/// recordsPerPage is not above 0).
		/// </summary>
		internal static Result Search(AuthSecurityToken token, string table, IList<string> fieldNames, string filter, string sort, int[] ownerIds,
			int recordsPerPage, int pageNumber, out List<Found> found, out string message)
		{
			found = new List<Found>();
			Result result;
			if (!Check(token, table, out result, out message))
				return result;
			Filter where;
			Comparison<Func<string, string>> order;
			try
			{
				where = Filter.Parse(filter);
				order = Filter.ParseSort(sort);
			}
			catch (FormatException e)
			{
				message = e.Message;
				return Result.InvalidParameters;
			}
			List<StoredRecord> records = Backend.Read<Table, List<StoredRecord>>(FileOf(token, table), t => t.Records);
			List<StoredRecord> hits = records
				.Where(r => ownerIds == null || ownerIds.Contains(r.OwnerId))
				.Where(r => where.Matches(name => Value(r, name)))
				.ToList();
			// A stable sort, so records the sort can't tell apart stay in record id order.
			hits = hits.Select((r, i) => new KeyValuePair<StoredRecord, int>(r, i)).ToList()
				.OrderBy(p => p, Comparer<KeyValuePair<StoredRecord, int>>.Create((a, b) =>
				{
					int c = order(n => Value(a.Key, n), n => Value(b.Key, n));
					return c != 0 ? c : a.Value.CompareTo(b.Value);
				}))
				.Select(p => p.Key).ToList();
			if (recordsPerPage > 0)
				hits = hits.Skip(Math.Max(0, pageNumber - 1) * recordsPerPage).Take(recordsPerPage).ToList();
			foreach (StoredRecord r in hits)
				found.Add(new Found { RecordId = r.RecordId, Fields = Fields(r, fieldNames), Stamp = Stamp(r) });
			return Result.NoError;
		}

		static string Stamp(StoredRecord r)
		{
			return string.Join("\n", r.Fields.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).Select(f => f.Name + "=" + f.Type + ":" + (f.Text ?? f.Bytes)));
		}

		internal static Result Count(AuthSecurityToken token, string table, string filter, out int count, out string message)
		{
			List<Found> found;
			Result result = Search(token, table, new string[] { RecordIdField }, filter, null, null, 0, 1, out found, out message);
			count = found.Count;
			return result;
		}

		/// <summary>Reads the first record (by id) of the owner and locks it for the caller; no record is no error.</summary>
		internal static Result ReadAndLock(AuthSecurityToken token, string table, int ownerId, out List<Field> record, out string message)
		{
			record = null;
			Result result;
			if (!Check(token, table, out result, out message))
				return result;
			string detail = "";
			List<Field> read = null;
			result = Backend.Change<Table, Result>(FileOf(token, table), t =>
			{
				StoredRecord r = t.Records.Where(x => x.OwnerId == ownerId).OrderBy(x => x.RecordId).FirstOrDefault();
				if (r == null)
					return Result.NoError;
				if (LockedByOther(r, token.ProfileId))
				{
					detail = "Record " + r.RecordId + " is locked by another player.";
					return Result.RecordLocked;
				}
				r.LockedBy = token.ProfileId;
				r.LockedUntil = DateTime.UtcNow.Add(LockTime).Ticks;
				read = Fields(r, null);
				return Result.NoError;
			});
			record = read;
			message = detail;
			return result;
		}
	}
}
