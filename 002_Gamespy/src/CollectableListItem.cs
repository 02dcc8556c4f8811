/*
 * Shows one collectable as a localized name chosen by its value type plus its quantity.
 * TweenFinished destroys the entry's object.
 */
using UnityEngine;

[AddComponentMenu("")]
public class CollectableListItem : MonoBehaviour 
{
	public UILabel name;
	public UILabel value;
	public UISprite icon;
	
	public void Set(CollectableItem item)
	{
		if(name != null)
		{
			// For currency and XP types, fixed keys are used. For items, the item's own name is
			// used. Any other type leaves the name label unchanged.
			switch(item.valueType)
			{
			case ValueType.SoftCurrency:
				name.text = Localization.instance.Get("SC");
				break;
			case ValueType.HardCurrency:
				name.text = Localization.instance.Get("HC");
				break;
			case ValueType.XP:
				name.text = Localization.instance.Get("XP");
				break;
			case ValueType.Item:
				ItemData itemData = GameApp.Instance.ItemDataManager.GetItem(item.itemId);
				name.text = Localization.instance.Get(itemData.itemName);
				break;
			}
		}
		
		if(value != null)
		{
			value.text = item.quantity.ToString();
		}
	}
	
	private void TweenFinished()
	{
		Destroy(gameObject);
	}
}
