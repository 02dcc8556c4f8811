/*
 * Wraps WELBELIX user attributes and their meta attributes in typed get and set helpers keyed by
 * collection name, alongside the collection-name constants and their registration. Every helper
 * takes the error code by ref and does nothing when it is already not None, so a caller can chain
 * many reads or writes and check the code once; the first failure stops the rest. Attribute
 * getters turn a missing attribute into the supplied default and leave the code at None. Bool,
 * float and Vector3 values are stored as text and parsed back. Failures go through Debug_LogError,
 * which shows a pop-up only when alerts are enabled.
 */
using UnityEngine;


public static class GServeUtil
{
	/// <summary>
	/// Collection names passed as collectionName to the helpers below and registered in
	/// RegisterCollections.
	/// </summary>
	public static readonly string COLLECTION_SUMMARY				= "summary";
	public static readonly string COLLECTION_SCORES					= "scores";
	public static readonly string COLLECTION_LOADOUT				= "loadout";
	public static readonly string COLLECTION_INVENTORY				= "inventory";
	public static readonly string COLLECTION_PLAYER_DATA			= "player_data";
	public static readonly string COLLECTION_MISSION_STATUS			= "mission_status";
	public static readonly string COLLECTION_MISSION_PROGRESS		= "mission_progress";
	public static readonly string COLLECTION_HIRED_BROS				= "hired_bros";
	public static readonly string COLLECTION_PLAYER_STATISTICS		= "player_statistics";
	public static readonly string COLLECTION_PLAYER_SHARED_DATA		= "player_shared_data";

	/// <summary>
	/// Seven of the names above; scores, hired_bros and player_shared_data are not in this list.
	/// </summary>
	public static readonly string[] collectionsRequired =
	{
		COLLECTION_SUMMARY,
		COLLECTION_LOADOUT,
		COLLECTION_INVENTORY,
		COLLECTION_PLAYER_DATA,
		COLLECTION_MISSION_STATUS,
		COLLECTION_MISSION_PROGRESS,
		COLLECTION_PLAYER_STATISTICS,
	};
   
   	/// <summary>
   	/// Registers each collection name with WELBELIX under its summary, public or private kind. This
   	/// should run before any user data is read through the helpers below.
   	/// </summary>
   	public static void RegisterCollections()
	{
		WELBELIX.RegisterSummaryCollection( COLLECTION_SUMMARY );
		WELBELIX.RegisterSummaryCollection( COLLECTION_SCORES );
		
		WELBELIX.RegisterPublicCollection( COLLECTION_LOADOUT );
		WELBELIX.RegisterPublicCollection( COLLECTION_PLAYER_STATISTICS );
		
		WELBELIX.RegisterPrivateCollection( COLLECTION_INVENTORY );
		WELBELIX.RegisterPrivateCollection( COLLECTION_PLAYER_DATA );
		WELBELIX.RegisterPrivateCollection( COLLECTION_MISSION_STATUS );
		WELBELIX.RegisterPrivateCollection( COLLECTION_MISSION_PROGRESS );
		WELBELIX.RegisterPrivateCollection( COLLECTION_HIRED_BROS );
		WELBELIX.RegisterPrivateCollection( COLLECTION_PLAYER_STATISTICS );
	}
	
	
	
	
	
	/// <summary>
	/// Returns null either when error was already set on entry or when the user has no such
	/// collection; only the second case sets CollectionNotFound. Unlike the attribute getters, this
	/// code is not reset to None, so a missing collection stops every later chained helper.
	/// </summary>
	public static WELBELIXAttributeCollection GetCollection(WELBELIXUser user, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		WELBELIXAttributeCollection  collection = null;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			collection = user.GetCollection( collectionName );
			
			if( collection == null )
			{
				error = WELBELIXAttribute.ErrorCode.CollectionNotFound; 
			}
		}
		return collection;
	}
	


	/// <summary>
	/// Reads the attribute's text and parses it with bool.TryParse, which accepts True or False in
	/// any letter case, matching what SetBoolAttributeValue writes. A missing attribute and
	/// unparsable text are both treated as not found.
	/// </summary>
	public static bool GetBoolAttributeValue(WELBELIXUser user, string attributeName, string collectionName, bool defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		bool val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = user.GetAttribute( attributeName, collectionName );
			if( attribute == null || false == bool.TryParse(  attribute.getVal_string(), out val ) ) 
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			// Not found is not an error here: the code goes back to None and the default is
			// returned. Resetting val matters because a failed TryParse has already overwritten it
			// with false.
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetBoolAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// Bools are stored as string attributes via bool.ToString, so the stored text is True or
	/// False.
	/// </summary>
	public static void SetBoolAttributeValue(WELBELIXUser user, string attributeName, bool value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			error = user.SetStringAttributeValue( attributeName, value.ToString(), collectionName );
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetBoolAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
	}




	/// <summary>
	/// Unlike the bool and float getters, the value is read with getVal_int64 rather than parsed
	/// from text, so only a missing attribute falls back to defaultValue.
	/// </summary>
	public static long GetIntegerAttributeValue(WELBELIXUser user, string attributeName, string collectionName, long defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		long val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = user.GetAttribute( attributeName, collectionName );
			if( attribute != null ) 
			{
				val = attribute.getVal_int64();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetIntegerAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// Stores the long through the user's own integer setter; the returned code replaces error, so
	/// a failure here makes every later chained call a no-op.
	/// </summary>
	public static void SetIntegerAttributeValue(WELBELIXUser user, string attributeName, long value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			error = user.SetIntegerAttributeValue( attributeName, value, collectionName );
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetIntegerAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
	}


	
	/// <summary>
	/// Same flow as GetIntegerAttributeValue, but the value is read with getVal_uint64.
	/// </summary>
	public static ulong GetUIntegerAttributeValue(WELBELIXUser user, string attributeName, string collectionName, ulong defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		ulong val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = user.GetAttribute( attributeName, collectionName );
			if( attribute != null )
			{
				val = attribute.getVal_uint64();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetUIntegerAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return val;
	}
	
	public static void SetUIntegerAttributeValue(WELBELIXUser user, string attributeName, ulong value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			error = user.SetUIntegerAttributeValue( attributeName, value, collectionName );
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetUIntegerAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
	}


	
	/// <summary>
	/// A present attribute's text is returned as is, even when empty; only a missing attribute
	/// yields defaultValue.
	/// </summary>
	public static string GetStringAttributeValue(WELBELIXUser user, string attributeName, string collectionName, string defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		string val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = user.GetAttribute( attributeName, collectionName );
			if( attribute != null )
			{
				val = attribute.getVal_string();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetStringAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// A null value is logged and nothing is written, but error is left untouched, so chained calls
	/// after this one still run.
	/// </summary>
	public static void SetStringAttributeValue(WELBELIXUser user, string attributeName, string value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( value != null )
		{
			if( WELBELIXAttribute.ErrorCode.None == error)
			{
				error = user.SetStringAttributeValue( attributeName, value, collectionName );
				if( WELBELIXAttribute.ErrorCode.None != error)
				{
					Debug_LogError("GServeUtil.SetStringAttributeValue("+attributeName+", "+collectionName+") error "+error);
				}
			}
		}
		else
		{
			Debug_LogError("GServeUtil.SetStringAttributeValue("+attributeName+", "+collectionName+") value is null");
		}
	}


	
	/// <summary>
	/// Floats are stored as text. float.TryParse without a format provider uses the current
	/// culture, as does the float.ToString in SetFloatAttributeValue. A missing attribute or
	/// unparsable text returns defaultValue with error still None.
	/// </summary>
	public static float GetFloatAttributeValue(WELBELIXUser user, string attributeName, string collectionName, float defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		float val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = user.GetAttribute( attributeName, collectionName );
			if( attribute == null || false == float.TryParse(  attribute.getVal_string(), out val ) ) 
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetFloatAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return val;
	}

	public static void SetFloatAttributeValue(WELBELIXUser user, string attributeName, float value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			error = user.SetStringAttributeValue( attributeName, value.ToString(), collectionName );
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetFloatAttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
	}
	

	
	/// <summary>
	/// A Vector3 is kept as three float attributes with _x, _y and _z suffixes, so attributeName
	/// pos uses pos_x, pos_y and pos_z. Each component falls back to its own default, because
	/// GetFloatAttributeValue already resets not found to None. For example, with only pos_x stored
	/// as 2.5 and a default of (0,0,0), the result is (2.5,0,0).
	/// </summary>
	public static Vector3 GetVector3AttributeValue(WELBELIXUser user, string attributeName, string collectionName, Vector3 defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		Vector3 vec = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			vec.x = GetFloatAttributeValue( user, attributeName + "_x", collectionName, defaultValue.x, ref error );
			vec.y = GetFloatAttributeValue( user, attributeName + "_y", collectionName, defaultValue.y, ref error );
			vec.z = GetFloatAttributeValue( user, attributeName + "_z", collectionName, defaultValue.z, ref error );
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				vec = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetVector3AttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return vec;
	}

	/// <summary>
	/// Writes the components in x, y, z order. Each float setter skips when error is not None, so a
	/// failure on x leaves y and z unwritten.
	/// </summary>
	public static void SetVector3AttributeValue(WELBELIXUser user, string attributeName, Vector3 value, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			SetFloatAttributeValue( user, attributeName + "_x", value.x, collectionName, ref error );
			SetFloatAttributeValue( user, attributeName + "_y", value.y, collectionName, ref error );
			SetFloatAttributeValue( user, attributeName + "_z", value.z, collectionName, ref error );
			// A component failure is logged once by SetFloatAttributeValue and again here with the
			// base attribute name.
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetVector3AttributeValue("+attributeName+", "+collectionName+") error "+error);
			}
		}
	}







	/// <summary>
	/// Returns the raw attribute so callers can reach its meta attributes. Null with error None
	/// means the attribute does not exist; null with a non-None code means the lookup was skipped.
	/// </summary>
	public static WELBELIXAttribute GetAttribute(WELBELIXUser user, string attributeName, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		WELBELIXAttribute attribute = null;
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			attribute = user.GetAttribute( attributeName, collectionName );
			
			if( attribute == null ) 
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				attribute = null;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetAttribute("+attributeName+", "+collectionName+") error "+error);
			}
		}
		return attribute;
	}










	/// <summary>
	/// Meta helpers work on named meta attributes under parentAttribute, with the same chaining and
	/// default rules as the user attribute helpers. In all six meta getters, a null parent returns
	/// the default without touching error.
	/// </summary>
	public static bool GetBoolMetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, bool defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		bool val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute == null || false == bool.TryParse(  attribute.getVal_string(), out val ) ) 
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetBoolMetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// Upserts: an existing meta attribute is updated in place, otherwise a new one is inserted
	/// under the parent. parentAttribute must be non-null, since the setters use it without a
	/// check.
	/// </summary>
	public static void SetBoolMetaAttributeValue(string attributeName, bool value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				error = attribute.Update( value.ToString() );
			}
			else
			{
				error = parentAttribute.InsertMetaAttribute(new WELBELIXAttribute( attributeName, value.ToString() ));
			}
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetBoolMetaAttributeValue("+attributeName+") error "+error);
			}
		}
	}




	public static long GetIntegerMetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, long defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		long val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null ) 
			{
				val = attribute.getVal_int64();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetIntegerMetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return val;
	}
	
	/// <summary>
	/// Same upsert as the bool setter, but the long goes directly to Update and to the
	/// WELBELIXAttribute constructor, so it is stored as an integer, not as text.
	/// </summary>
	public static void SetIntegerMetaAttributeValue(string attributeName, long value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				error = attribute.Update( value );
			}
			else
			{
				error = parentAttribute.InsertMetaAttribute(new WELBELIXAttribute( attributeName, value ));
			}
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetIntegerMetaAttributeValue("+attributeName+") error "+error);
			}
		}
	}
	
	
	
	public static ulong GetUIntegerMetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, ulong defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		ulong val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				val = attribute.getVal_uint64();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetUIntegerMetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return val;
	}
	
	/// <summary>
	/// Same as SetIntegerMetaAttributeValue, using the ulong overloads.
	/// </summary>
	public static void SetUIntegerMetaAttributeValue(string attributeName, ulong value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				error = attribute.Update( value );
			}
			else
			{
				error = parentAttribute.InsertMetaAttribute(new WELBELIXAttribute( attributeName, value ));
			}
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetUIntegerMetaAttributeValue("+attributeName+") error "+error);
			}
		}
	}




	/// <summary>
	/// Present meta attribute text is returned even when empty; only a missing one gives
	/// defaultValue.
	/// </summary>
	public static string GetStringMetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, string defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		string val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				val = attribute.getVal_string();
			}
			else
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetStringMetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// A null value is logged and skipped without changing error; otherwise this does the same
	/// update-or-insert as the other meta setters.
	/// </summary>
	public static void SetStringMetaAttributeValue(string attributeName, string value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( value != null )
		{
			if( WELBELIXAttribute.ErrorCode.None == error)
			{
				WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
				if( attribute != null )
				{
					error = attribute.Update( value );
				}
				else
				{
					error = parentAttribute.InsertMetaAttribute(new WELBELIXAttribute( attributeName, value ));
				}
				if( WELBELIXAttribute.ErrorCode.None != error)
				{
					Debug_LogError("GServeUtil.SetStringMetaAttributeValue("+attributeName+") error "+error);
				}
			}
		}
		else
		{
			Debug_LogError("GServeUtil.SetStringMetaAttributeValue("+attributeName+") value is null");
		}
	}



	/// <summary>
	/// Parsed from text like GetFloatAttributeValue; a missing or unparsable meta attribute yields
	/// defaultValue, and the reset undoes the 0 a failed TryParse leaves in val.
	/// </summary>
	public static float GetFloatMetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, float defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		float val = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute == null || false == float.TryParse(  attribute.getVal_string(), out val ) ) 
			{
				error = WELBELIXAttribute.ErrorCode.AttributeNotFound;
			}
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				val = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetFloatMetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return val;
	}

	/// <summary>
	/// Stores the float's current-culture text, which GetFloatMetaAttributeValue parses back under
	/// the same culture rules.
	/// </summary>
	public static void SetFloatMetaAttributeValue(string attributeName, float value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			WELBELIXAttribute attribute = parentAttribute.GetMetaAttributeByName( attributeName );
			if( attribute != null )
			{
				error = attribute.Update( value.ToString() );
			}
			else
			{
				error = parentAttribute.InsertMetaAttribute(new WELBELIXAttribute( attributeName, value.ToString() ));
			}
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetFloatMetaAttributeValue("+attributeName+") error "+error);
			}
		}
	}
	


	/// <summary>
	/// Reads three meta attributes with _x, _y and _z suffixes. As in GetVector3AttributeValue,
	/// each missing component takes the matching component of defaultValue.
	/// </summary>
	public static Vector3 GetVector3MetaAttributeValue(string attributeName, WELBELIXAttribute parentAttribute, Vector3 defaultValue, ref WELBELIXAttribute.ErrorCode error)
	{
		Vector3 vec = defaultValue;
		if( WELBELIXAttribute.ErrorCode.None == error && parentAttribute != null)
		{
			vec.x = GetFloatMetaAttributeValue( attributeName + "_x", parentAttribute, defaultValue.x, ref error );
			vec.y = GetFloatMetaAttributeValue( attributeName + "_y", parentAttribute, defaultValue.y, ref error );
			vec.z = GetFloatMetaAttributeValue( attributeName + "_z", parentAttribute, defaultValue.z, ref error );
			
			if( WELBELIXAttribute.ErrorCode.AttributeNotFound == error)
			{
				error = WELBELIXAttribute.ErrorCode.None;
				vec = defaultValue;
			}
			else if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.GetVector3MetaAttributeValue("+attributeName+") error "+error);
			}
		}
		return vec;
	}

	/// <summary>
	/// Writes x, y then z. Each float meta setter checks error first, so a failure on one component
	/// skips the ones after it.
	/// </summary>
	public static void SetVector3MetaAttributeValue(string attributeName, Vector3 value, WELBELIXAttribute parentAttribute, ref WELBELIXAttribute.ErrorCode error)
	{
		if( WELBELIXAttribute.ErrorCode.None == error)
		{
			SetFloatMetaAttributeValue( attributeName + "_x", value.x, parentAttribute, ref error );
			SetFloatMetaAttributeValue( attributeName + "_y", value.y, parentAttribute, ref error );
			SetFloatMetaAttributeValue( attributeName + "_z", value.z, parentAttribute, ref error );
			if( WELBELIXAttribute.ErrorCode.None != error)
			{
				Debug_LogError("GServeUtil.SetVector3MetaAttributeValue("+attributeName+") error "+error);
			}
		}
	}




	
	
	
	
	/// <summary>
	/// Time in seconds as reported by the global WELBELIX connection, not the device clock.
	/// </summary>
	public static long GetNetworkCurrentTimeSeconds()
	{
		return WELBELIX.GetGlobalConnectionObject().GetNetworkCurrentTimeSeconds();
	}



	/// <summary>
	/// Every helper reports through here, so turning off GServeManager.AlertsEnabled silences all
	/// of them; nothing else is logged when it is off.
	/// </summary>
	public static void Debug_LogError(string message)
	{
		if(GServeManager.AlertsEnabled)
			WELBELIXPlatform.ShowGenericAlertPopup(message);
	}

}
