/*
 * Fills a yes/no popup for a received item: `Init` sets the name, icon, category, rating and
 * description, and for bonus items it shows how the main stat rises. Bonus popups that are not
 * info views add the item to the shared `ItemPopupsQueue` in `Init`. `OnDismiss` takes it out
 * again when either button fires, so the stat figures of other popups leave out items still
 * pending. `OnEnable` recomputes those figures once `Init` has set `mainStat`.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/WrapupV2ItemPopup")]
public class WrapupV2ItemPopup : YesNoPopup
{
	public UILabel titleLabel;

	public UILabel itemCategoryLabel;

	public UILabel itemDefenseBonus;

	public UILabel itemBonusValue;

	public UILabel itemNameLabel;

	public UISprite itemIconSprite;

	public GameObject powerBadge;

	public UILabel powerLabel;

	public UISprite itemRatingSprite;

	public GameObject armorStatBadge;

	public UILabel armorStatNameLabel;

	public UILabel armorStatBeforeLabel;

	public UILabel armorStatAfterLabel;

	public GameObject statBonusBadge;

	public float itemIconScale = 1f;

	private ProfileManager profileManager;

	private ItemDataManager itemDataManager;

	private ItemData receivedItemData;

	/// <summary>
	/// Together with `info`, this decides queue membership: only `bonus &amp;&amp; !info` adds and
	/// removes the item.
	/// </summary>
	private bool bonus;

	private bool info;

	private string mainStat;

	private const string DescriptionSuffix = "_LootDesc";

	private const string DefenseDescription = "ARMOR_LootDesc_Bonus";

	public string TitleLabel
	{
		get
		{
			return titleLabel.text;
		}
		set
		{
			titleLabel.text = value;
		}
	}

	public string ItemCategoryLabel
	{
		get
		{
			return itemCategoryLabel.text;
		}
		set
		{
			itemCategoryLabel.text = value;
		}
	}

	public string ItemNameLabel
	{
		get
		{
			return itemNameLabel.text;
		}
		set
		{
			itemNameLabel.text = value;
		}
	}

	private void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;
		control = GetComponent<ControlStateController>();
	}

	public void Init(ItemData item, bool bonus, bool info, YesNoPopup.OnYesPressed yesEvent, YesNoPopup.OnNoPressed noEvent)
	{
		receivedItemData = item;
		this.bonus = bonus;
		this.info = info;
		// This is the same test `OnDismiss` uses, so every item added here is removed on
		// dismissal.
		if (bonus && !info && null != ItemPopupsQueue.Instance)
		{
			ItemPopupsQueue.Instance.AddToQueuedStuff(item);
		}
		mainStat = receivedItemData.MainStat;
		itemNameLabel.text = receivedItemData.itemName;
		if (null != itemIconSprite)
		{
			itemIconSprite.atlas = SingletonMonoBehavior<UIPrefabsManager>.Instance.GetAtlasForItemIcon(receivedItemData);
			itemIconSprite.spriteName = receivedItemData.itemIconName;
			itemIconSprite.MakePixelPerfect();
			itemIconSprite.transform.localScale *= itemIconScale;
		}
		if (null != itemCategoryLabel)
		{
			string text = string.Empty;
			// Guns, collectables and mystery packs take their label from the second category
			// entry, so they need at least two entries; every other item takes the first.
			text = ((!receivedItemData.RelatesToCategory("GUNS") && !receivedItemData.RelatesToCategory("COLLECTABLES") && !receivedItemData.RelatesToCategory("MYSTERYPACKS")) ? receivedItemData.categories[0] : receivedItemData.categories[1]);
			if (!string.IsNullOrEmpty(text))
			{
				itemCategoryLabel.text = Localization.instance.Get(text);
			}
			else
			{
				itemCategoryLabel.text = string.Empty;
			}
		}
		// Bonus armor replaces the category with "New_ARMOR" and clears the message; the
		// description comes back only when `info` is set.
		if (bonus && item.RelatesToCategory("ARMOR"))
		{
			if (null != itemCategoryLabel)
			{
				itemCategoryLabel.text = Localization.instance.Get("New_ARMOR");
			}
			if (null != itemDefenseBonus)
			{
				itemDefenseBonus.text = string.Format(Localization.instance.Get("Stat_Increased_" + mainStat));
			}
			if (null != itemBonusValue)
			{
				// The localized per-stat format receives the item's stat value, and a "+" is
				// prefixed to the format string itself.
				itemBonusValue.text = string.Format("+" + Localization.instance.Get("Stat_Format_" + mainStat), item.GetStatValue(mainStat, 0));
			}
			if (null != messageLabel)
			{
				messageLabel.text = string.Empty;
			}
			if (info)
			{
				if (null != statBonusBadge)
				{
					// An info view of bonus armor drops the stat badge because it shows the
					// description instead.
					Object.Destroy(statBonusBadge);
				}
				if (null != messageLabel)
				{
					messageLabel.text = Localization.instance.Get(receivedItemData.localizedDescription);
				}
			}
		}
		else
		{
			if (null != statBonusBadge)
			{
				Object.Destroy(statBonusBadge);
			}
			if (null != messageLabel)
			{
				messageLabel.text = Localization.instance.Get(receivedItemData.localizedDescription);
			}
		}
		if (null != powerBadge)
		{
			// A zero scale hides the badge; it is shown only when the main stat is Power, with the
			// value truncated to an int.
			float num = 0f;
			if (receivedItemData.MainStat == "Power")
			{
				int num2 = (int)receivedItemData.GetStatValue("Power", 0);
				if (null != powerLabel)
				{
					powerLabel.text = num2.ToString();
				}
				num = 1f;
			}
			Vector3 localScale = new Vector3(num, num, num);
			powerBadge.transform.localScale = localScale;
		}
		if (null != armorStatBadge)
		{
			float num = 0f;
			// Only bonus items whose main stat is SPD, HPB or DEF show the before/after badge.
			if (bonus && (mainStat == "SPD" || mainStat == "HPB" || mainStat == "DEF"))
			{
				UpdateStatsBonus();
				num = 1f;
			}
			Vector3 localScale2 = new Vector3(num, num, num);
			armorStatBadge.transform.localScale = localScale2;
		}
		if (null != itemRatingSprite)
		{
			itemRatingSprite.spriteName = itemDataManager.GetRankBigPictureName(item);
		}
		AssignPressDelegates(yesEvent, noEvent, item);
		// `OnDismiss` is appended after the caller's delegates, so both buttons release the queued
		// item.
		yesPressed += OnDismiss;
		noPressed += OnDismiss;
	}

	private void UpdateStatsBonus()
	{
		if (!(null != armorStatBadge) || !bonus)
		{
			return;
		}
		if (mainStat == "SPD" || mainStat == "HPB" || mainStat == "DEF")
		{
			if (null != armorStatNameLabel)
			{
				armorStatNameLabel.text = Localization.instance.Get("Stat_Short_" + mainStat);
			}
			// The "before" value is the profile's collected stat minus what the queue holds for
			// that stat. With 50 collected and 10 queued, before shows 40, and an item worth 5
			// makes after 45.
			float num = profileManager.PlayerProfile.GetCollectedStat(mainStat) - ((null != ItemPopupsQueue.Instance) ? ItemPopupsQueue.Instance.QueuedStat(mainStat) : 0f);
			if (null != armorStatBeforeLabel)
			{
				armorStatBeforeLabel.text = string.Format(Localization.instance.Get("Stat_Format_" + mainStat), num);
			}
			if (null != armorStatAfterLabel)
			{
				float statValue = receivedItemData.GetStatValue(mainStat, 0);
				float num2 = num + statValue;
				armorStatAfterLabel.text = string.Format(Localization.instance.Get("Stat_Format_" + mainStat), num2);
			}
		}
	}

	private void OnEnable()
	{
		// `mainStat` stays null until `Init` runs, so an enable before `Init` does nothing.
		if (mainStat != null)
		{
			UpdateStatsBonus();
		}
	}

	private void OnDismiss(object notUsed)
	{
		if (bonus && !info && null != ItemPopupsQueue.Instance)
		{
			ItemPopupsQueue.Instance.RemoveFromQueuedStuff(receivedItemData);
		}
	}
}
