using System;

/// <summary>
/// Loot picked up during a mission, kept in the mission progress until the wrap-up awards it:
/// currency and XP add up at once, items wait in the loot list. An item shows itemId (a crate,
/// say) and gives hiddenItemId once opened.
/// </summary>
[Serializable]
public class CollectableItem
{
	public string itemId;
	public string hiddenItemId;
	public int quantity;
	public ValueType valueType;

	static readonly string ATTR_COLLECTABLE_ITEM			= "CollectableItem";

	// meta attributes
	static readonly string META_ATTR_HIDDEN_ITEM_ID			= "HiddenItemId";
	static readonly string META_ATTR_QUANTITY				= "Quantity";
	static readonly string META_ATTR_VALUE_TYPE				= "ValueType";

	public WELBELIXAttribute.ErrorCode LoadMissionProgress(WELBELIXUser user, int index)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		itemId = GServeUtil.GetStringAttributeValue(user, ATTR_COLLECTABLE_ITEM + "_" + index, GServeUtil.COLLECTION_MISSION_PROGRESS, string.Empty, ref error);

		WELBELIXAttribute attribute = GServeUtil.GetAttribute(user, ATTR_COLLECTABLE_ITEM + "_" + index, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
		hiddenItemId = GServeUtil.GetStringMetaAttributeValue(META_ATTR_HIDDEN_ITEM_ID, attribute, string.Empty, ref error);
		quantity = (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_QUANTITY, attribute, 0, ref error);
		valueType = (ValueType)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_VALUE_TYPE, attribute, (long)ValueType.Item, ref error);

		return error;
	}

	public WELBELIXAttribute.ErrorCode SaveMissionProgress(WELBELIXUser user, int index)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		GServeUtil.SetStringAttributeValue(user, ATTR_COLLECTABLE_ITEM + "_" + index, itemId, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);

		WELBELIXAttribute attribute = GServeUtil.GetAttribute(user, ATTR_COLLECTABLE_ITEM + "_" + index, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
		GServeUtil.SetStringMetaAttributeValue(META_ATTR_HIDDEN_ITEM_ID, hiddenItemId != null ? hiddenItemId : string.Empty, attribute, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_QUANTITY, quantity, attribute, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_VALUE_TYPE, (long)valueType, attribute, ref error);

		return error;
	}
}
