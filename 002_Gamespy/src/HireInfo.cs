/*
 * Holds an avatar id and the network-time second it was hired. It reads and writes both as integer
 * attributes in the hired-brothers collection, with names suffixed by an index; index 3 uses
 * "AvatarId_3" and "HiredOnNetworkTimeSeconds_3". Both reads default to 0 and share one error
 * code.
 */
using UnityEngine;

public class HireInfo
{
	public long AvatarId
	{
		get
		{
			return this.avatarId;
		}
	}
	
	public long HiredOnNetworkTimeSeconds
	{
		get
		{
			return this.hiredOnNetworkTimeSeconds;
		}
		set
		{
			this.hiredOnNetworkTimeSeconds = value;
		}
	}
	/***********************************************************************************************/
	private long avatarId = 0;
	/// <summary>
	/// Network time, so values from different devices can be compared.
	/// </summary>
	private long hiredOnNetworkTimeSeconds = 0;
	
	private static readonly string ATTR_AVATAR_ID				       = "AvatarId";
	private static readonly string ATTR_HIRED_ON_NETWORK_TIME_SECONDS  = "HiredOnNetworkTimeSeconds";   // network time, not local time!
	
	/***********************************************************************************************/
	
	private HireInfo()
	{
	}
	
	public HireInfo(long avatarId, long hiredOnNetworkTimeSeconds)
	{
		this.avatarId = avatarId;
		this.hiredOnNetworkTimeSeconds = hiredOnNetworkTimeSeconds;
	}
	
	private WELBELIXAttribute.ErrorCode LoadBrotherhoodStatus(WELBELIXUser user, int index)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		
		avatarId    	            = GServeUtil.GetIntegerAttributeValue(user, ATTR_AVATAR_ID + "_" + index, GServeUtil.COLLECTION_HIRED_BROS, 0, ref error);
		hiredOnNetworkTimeSeconds   = GServeUtil.GetIntegerAttributeValue(user, ATTR_HIRED_ON_NETWORK_TIME_SECONDS + "_" + index, GServeUtil.COLLECTION_HIRED_BROS, 0, ref error);
		
		return error;
	}

	public WELBELIXAttribute.ErrorCode SaveBrotherhoodStatus(WELBELIXUser user, int index)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		
		GServeUtil.SetIntegerAttributeValue(user, ATTR_AVATAR_ID + "_" + index, 						avatarId, 					GServeUtil.COLLECTION_HIRED_BROS, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_HIRED_ON_NETWORK_TIME_SECONDS + "_" + index, 	hiredOnNetworkTimeSeconds, 	GServeUtil.COLLECTION_HIRED_BROS, ref error);
		
		return error;
	}
	
	/// <summary>
	/// If error is already set on entry, nothing is loaded and null is returned. A failed load also
	/// returns null, and its error is left in the ref argument.
	/// </summary>
	public static HireInfo CreateAndLoadBrotherhoodStatus(WELBELIXUser user, int index, ref WELBELIXAttribute.ErrorCode error)
	{
		HireInfo hireInfo = null;
		
		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			hireInfo = new HireInfo();
			
			error = hireInfo.LoadBrotherhoodStatus(user, index);
			
			if (error != WELBELIXAttribute.ErrorCode.None)
			{
				hireInfo = null;
			}
		}
		return hireInfo;
	}
}
