// Stands in for the GameSpy SDK's Gamespy.Common namespace: the request states, the one result
// code set every request answers with, and the typed fields of a cloud-storage record. (Record
// itself is the project's own Gamespy/Common/Record.cs.)
using System;

namespace Gamespy.Common
{
	/// <summary>Where a polled request stands: the caller keeps calling until it reads Complete.</summary>
	public enum RequestState
	{
		Beginning,
		Processing,
		Complete,
	}

	/// <summary>How a request ended; NoError is the one success value.</summary>
	public enum Result
	{
		NoError,
		UserNotFound,
		InvalidProfile,
		InvalidPassword,
		InvalidGameCredentials,
		InvalidEmail,
		UniqueNickInUse,
		NotAuthenticated,
		InvalidParameters,
		RecordNotFound,
		RecordLocked,
		NotRecordOwner,
		FileNotFound,
		HostNotFound,
		SessionNotFound,
		SessionNotJoined,
	}

	public enum FieldType
	{
		intValue,
		asciiStringValue,
		binaryDataValue,
		dateAndTimeValue,
	}

	/// <summary>One named, typed value of a record: text for every type but binary data, which is bytes.</summary>
	public class Field
	{
		public Field(string name, FieldType type, string value)
		{
			Name = name;
			Type = type;
			ValueString = value;
		}

		public Field(string name, FieldType type, byte[] value)
		{
			Name = name;
			Type = type;
			ValueArray = value;
			ValueString = value == null ? null : Convert.ToHexString(value);
		}

		public string Name { get; private set; }
		public FieldType Type { get; private set; }
		public string ValueString { get; private set; }
		public byte[] ValueArray { get; private set; }
	}
}
