using System;
using System.Collections.Generic;
using System.Globalization;
using Gamespy.Auth;
using Gamespy.CloudStorage;
using Gamespy.Common;

/// <summary>
/// The game's access to its GameSpy cloud-storage tables, as the player Gamespy_Authenticate signed
/// in: each call runs as a request object over the next frames (see GripNetwork_Request), answers
/// its callback once, and returns the request so that it can be cancelled.
/// </summary>
public static class GripNetwork
{
	public enum Result
	{
		Success,
		Failed,
		RecordNotFound,
	}

	private static AuthSecurityToken SecurityToken
	{
		get { return Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken; }
	}

	/// <summary>
	/// One page of the records that pass the filter, in the sort's order (null for none), of any
	/// owner or of the given ones. The data has a row a record and a column a field name;
	/// RecordNotFound when no record passes.
	/// </summary>
	public static GripNetwork_RequestBase SearchRecords(string tableName, string[] fieldNames, string filter, string sort, int[] ownerIds,
		int recordsPerPage, int pageNumber, Action<Result, GripField[,]> whenDone)
	{
		GameDataTable table = null;
		return GripNetwork_Request.Start("GripNetwork.SearchRecords " + tableName, delegate()
		{
			if (table == null) table = new GameDataTable(SecurityToken, tableName);
			return table.Search(fieldNames, filter, sort, ownerIds, recordsPerPage, pageNumber);
		}, delegate()
		{
			if (table.Result != Gamespy.Common.Result.NoError)
			{
				Answer(whenDone, ToResult(table.Result), null);
				return;
			}
			List<Record> records = table.Search_Records;
			GripField[,] data = new GripField[records.Count, fieldNames.Length];
			for (int i = 0; i < records.Count; i++)
			{
				for (int j = 0; j < fieldNames.Length; j++)
				{
					data[i, j] = ToGripField(fieldNames[j], records[i].Fields.Find(f => string.Equals(f.Name, fieldNames[j], StringComparison.OrdinalIgnoreCase)));
				}
			}
			Answer(whenDone, records.Count > 0 ? Result.Success : Result.RecordNotFound, data);
		});
	}

	/// <summary>
	/// Stores a new record of the signed-in player; the answer has its record id.
	/// </summary>
	public static GripNetwork_RequestBase CreateRecord(string tableName, GripField[] fields, Action<Result, int> whenDone)
	{
		GameDataTable table = null;
		Record record = ToRecord(fields);
		return GripNetwork_Request.Start("GripNetwork.CreateRecord " + tableName, delegate()
		{
			if (table == null) table = new GameDataTable(SecurityToken, tableName);
			return table.CreateRecord(record);
		}, delegate()
		{
			if (whenDone != null) whenDone(ToResult(table.Result), table.CreateRecord_RecordId);
		});
	}

	/// <summary>
	/// Sets the given fields of a record, leaving its other fields as they are.
	/// </summary>
	public static GripNetwork_RequestBase UpdateRecord(string tableName, int recordId, GripField[] fields, Action<Result> whenDone)
	{
		GameDataTable table = null;
		Record record = ToRecord(fields);
		return GripNetwork_Request.Start("GripNetwork.UpdateRecord " + tableName, delegate()
		{
			if (table == null) table = new GameDataTable(SecurityToken, tableName);
			return table.UpdateRecord(recordId, record);
		}, delegate()
		{
			if (whenDone != null) whenDone(ToResult(table.Result));
		});
	}

	private static void Answer(Action<Result, GripField[,]> whenDone, Result result, GripField[,] data)
	{
		if (whenDone != null) whenDone(result, data);
	}

	private static Result ToResult(Gamespy.Common.Result result)
	{
		if (result == Gamespy.Common.Result.NoError) return Result.Success;
		if (result == Gamespy.Common.Result.RecordNotFound) return Result.RecordNotFound;
		return Result.Failed;
	}

	private static Record ToRecord(GripField[] fields)
	{
		List<Field> list = new List<Field>();
		foreach (GripField field in fields)
		{
			switch (field.mType)
			{
				case GripField.GripFieldType.Int:
					list.Add(new Field(field.mName, FieldType.intValue, field.mInt.HasValue ? field.mInt.Value.ToString(CultureInfo.InvariantCulture) : null));
					break;
				case GripField.GripFieldType.DateAndTime:
					list.Add(new Field(field.mName, FieldType.dateAndTimeValue, field.mDateAndTime.HasValue ? field.mDateAndTime.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) : null));
					break;
				default:
					list.Add(new Field(field.mName, FieldType.asciiStringValue, field.mString));
					break;
			}
		}
		return new Record(list);
	}

	/// <summary>
	/// The record's field as a GripField; a field the record lacks comes back with no value.
	/// </summary>
	private static GripField ToGripField(string name, Field field)
	{
		GripField gripField = new GripField();
		gripField.mName = name;
		gripField.mType = GripField.GripFieldType.AsciiString;
		if (field == null)
		{
			return gripField;
		}
		int number;
		DateTime time;
		if (field.Type == FieldType.intValue && int.TryParse(field.ValueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
		{
			gripField.mType = GripField.GripFieldType.Int;
			gripField.mInt = number;
		}
		else if (field.Type == FieldType.dateAndTimeValue && DateTime.TryParse(field.ValueString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
		{
			gripField.mType = GripField.GripFieldType.DateAndTime;
			gripField.mDateAndTime = time;
		}
		else
		{
			gripField.mString = field.ValueString;
		}
		return gripField;
	}
}
