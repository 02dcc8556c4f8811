/*
 * Shows a completed collection's items, bonus text and the main stat value before and after the
 * bonus. Init fills slots and labels and queues the collection with ItemPopupsQueue. ClosePressed,
 * reached by button or back key, fires the close callback once and removes the collection from
 * that queue. OnEnable recomputes the stat lines in case the profile or queue changed.
 */
using System;
using UnityEngine;

[AddComponentMenu("")]
public class CollectionCompletePopup : MonoBehaviour
{
	public CollectionsItem[] items;
	public GameObject[] itemRoots;
	public UILabel collectionNameLabel;
	public UILabel collectionBonusLabel;
	public UILabel collectionDescriptionLabel;

	public UILabel armorStatNameLabel;
	public UILabel armorStatBeforeLabel;
	public UILabel armorStatAfterLabel;

	private ControlStateController control;
	private Action<object> closeEvent;
	private CollectionData targetCollection;
	private bool closed;
	private ProfileManager profileManager;
	
	public void Init(CollectionData collection, Action<object> noEvent)
	{
		profileManager = GameApp.Instance.ProfileManager;
		
		targetCollection = collection;
		closeEvent = noEvent;
		control = GetComponent<ControlStateController>();
		// Queuing here, before UpdateStatsBonus, lets the before value exclude queued amounts;
		// ClosePressed removes it again.
		if( ItemPopupsQueue.Instance!=null )
		{
			ItemPopupsQueue.Instance.AddToQueuedStuff( targetCollection );
		}
		
		string mainStat = collection.MainStat;
		
		if(collection.category == "ARMOR")
		{
			// Armor fills fixed slots, 0 for head, 1 for torso and 2 for legs. Items matching none
			// of these categories are skipped.
			for(int i=0; i<collection.items.Count; i++)
			{
				ItemData itemData = collection.items[i];
				if(itemData.RelatesToCategory("HEAD") == true)
				{
					items[0].Set(itemData, null);
				}
				else if(itemData.RelatesToCategory("TORSO") == true)
				{
					items[1].Set(itemData, null);
				}
				else if(itemData.RelatesToCategory("LEGS") == true)
				{
					items[2].Set(itemData, null);
				}
			}
		}
		else
		{
			// Other categories fill slots by position, and slots beyond the collection's item
			// count are set to null.
			for(int i=0; i<items.Length; i++)
			{
				if(collection.items.Count <= i)
				{
					items[i].Set(null, null);
				}
				else
				{
					items[i].Set(collection.items[i], null);
				}
			}
		}

		for(int i=0; i<items.Length; i++)
		{
			CollectionsItem item = items[i];
			// Slots left without an item have their root object destroyed.
			if(item.GetItem() == null)
			{
				Destroy(itemRoots[i]);
			}
		}

		if(collectionBonusLabel != null)
		{
			collectionBonusLabel.text = string.Format(Localization.instance.Get("Collections_Popup_Bonus_" + mainStat), collection.GetStatValue(mainStat));
		}
		if(collectionDescriptionLabel != null)
		{
			collectionDescriptionLabel.text = Localization.instance.Get("Collections_Popup_" + collection.category);
		}
		if(collectionNameLabel != null)
		{
			collectionNameLabel.text = collection.collectionName;
		}

		UpdateStatsBonus();
	}

	private void UpdateStatsBonus()
	{
		string mainStat = targetCollection.MainStat;

		if(armorStatNameLabel != null)
		{
			armorStatNameLabel.text = Localization.instance.Get("Stat_Short_" + mainStat);
		}

		// Subtracts queued amounts from the profile's stat. For example, a collected stat of 30
		// with 10 queued and a collection value of 5 shows 20 before and 25 after.
		float statBefore = profileManager.PlayerProfile.GetCollectedStat(mainStat) - (ItemPopupsQueue.Instance != null ? ItemPopupsQueue.Instance.QueuedStat( mainStat ) : 0f);
		if(armorStatBeforeLabel != null)
		{
			armorStatBeforeLabel.text = string.Format(Localization.instance.Get("Stat_Format_" + mainStat), statBefore);
		}
		if(armorStatAfterLabel != null)
		{
			float statAfter = statBefore + targetCollection.GetStatValue(mainStat);
			armorStatAfterLabel.text = string.Format(Localization.instance.Get("Stat_Format_" + mainStat), statAfter);
		}
	}
	
	private void OnEnable()
	{
		if(targetCollection != null)
			UpdateStatsBonus();
	}
	
	private void ClosePressed()
	{
		// Guards against a button press and the back key both closing in the same session.
		if(closed) // ensure we only get called once
			return;
		closed = true;
		
		// Dismisses before invoking the callback and clears the callback afterwards, so it cannot
		// fire again.
		control.Dismiss();
		if(closeEvent!=null)
		{
			closeEvent(targetCollection);
			closeEvent = null;
		}
		
		if(ItemPopupsQueue.Instance != null)
		{
			ItemPopupsQueue.Instance.RemoveFromQueuedStuff(targetCollection);
		}
	}

	private void Update()
	{
		if(GameApp.IsBackKeyPressed(control))
		{
			ClosePressed();
		}
	}
}
