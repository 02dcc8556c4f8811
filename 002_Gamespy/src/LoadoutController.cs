/*
 * Manages selectable items, each a control with tweens and two collider sets, in three visual
 * states: default after Reset, and activated or hidden after ActivateItem. Start hooks each item's
 * click events and collects its tweens. The state methods play one tween group per item and switch
 * which colliders accept input. selection tracks the chosen item and indexes items in
 * GetSelectionCategory.
 */
using UnityEngine;

public class LoadoutController : MonoBehaviour
{
	[System.Serializable]
	public class ItemInfo
	{
		public string category;
		public GameObject control;
		public Collider[] defaultStateColliders;
		public Collider[] activeStateColliders;
		public UITweener[] tweens;
	}
	
	public int defaultTweenGroup;
	public int activateTweenGroup;
	public int hideTweenGroup;
	public ItemInfo[] items;
	
	private int selection = 0;
	
	void Start()
	{
		for(int i = 0; i < items.Length; ++i)			
		{
			ItemInfo info = items[i];
			if(info == null)
			{
				continue;
			}
			
			UIButtonRaiseEvent[] buttonEvents = info.control.GetComponentsInChildren<UIButtonRaiseEvent>();
			foreach(UIButtonRaiseEvent evt in buttonEvents)
			{
				// The item index rides in userData so OnItemClick can recover it.
				evt.userData = i;
				evt.OnClickEvent += OnItemClick;
			}
			
			info.tweens = info.control.GetComponentsInChildren<UITweener>();			
			foreach(UITweener t in info.tweens)
			{
				// Tweens in the three managed groups are disabled so they stay still until
				// StartTweenGroup plays them.
				if(	t.tweenGroup == defaultTweenGroup ||
					t.tweenGroup == activateTweenGroup ||
					t.tweenGroup == hideTweenGroup )
				{
					t.enabled = false;
				}
			}
		}
		
		Reset();
	}
	
	public int GetSelection()
	{
		return selection;
	}
	public string GetSelectionCategory()
	{
		return items[selection].category;
	}
	
	private void OnItemClick(object index)
	{
		selection = (int)index;
	}
	
	public void ActivateItem(GameObject itemControl)
	{
		for(int i = 0; i < items.Length; ++i)			
		{
			ItemInfo info = items[i];
			if(info == null)
			{
				continue;
			}
			
			// selection changes only when a control matches. If none does, every item plays its
			// hide tweens and selection keeps its old value.
			if( info.control == itemControl )
			{
				selection = i;
			}
			
			if( info.control != itemControl )
			{
				StartTweenGroup( info, hideTweenGroup );
			}
			else
			{
				StartTweenGroup( info, activateTweenGroup );
			}
			
			foreach(Collider c in info.defaultStateColliders)
			{
				c.enabled = false;
			}
			
			foreach( Collider c in info.activeStateColliders )
			{
				if( info.control == itemControl )
				{
					c.enabled = true;
				}
				else
				{
					c.enabled = false;	
				}
			}
		}
	}
	
	public void ActivateItem(int index)
	{
		// index is stored as given; an index with no matching item hides every item.
		selection = index;
		
		for(int i = 0; i < items.Length; ++i)			
		{
			ItemInfo info = items[i];
			if(info == null)
			{
				continue;
			}
			
			if( i != index )
			{
				StartTweenGroup( info, hideTweenGroup );					
			}
			else
			{
				StartTweenGroup( info, activateTweenGroup );
			}
			
			foreach(Collider c in info.defaultStateColliders)
			{
				c.enabled = false;
			}
			
			foreach( Collider c in info.activeStateColliders )
			{
				if( i == selection )
				{
					c.enabled = true;
				}
				else
				{
					c.enabled = false;	
				}
			}
		}
	}
	
	public void Reset()
	{
		selection = 0;
		
		for(int i = 0; i < items.Length; ++i)			
		{
			ItemInfo info = items[i];
			if(info == null)
			{
				continue;
			}
			
			StartTweenGroup(info, defaultTweenGroup);
			
			foreach(Collider c in info.defaultStateColliders)
			{
				c.enabled = true;
			}
			
			foreach(Collider c in info.activeStateColliders)
			{
				c.enabled = false;
			}
		}
	}
	
	
	private void StartTweenGroup(ItemInfo item, int group)
	{
		foreach(UITweener t in item.tweens)
		{
			if(t.tweenGroup == group)
			{
				// Play(true) runs the tween forward, and Reset puts it back at its start so it
				// plays from the beginning.
				t.Play(true);
				t.Reset();
			}
		}
	}
}
