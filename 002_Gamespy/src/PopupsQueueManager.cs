using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the menus' popups one at a time. Each Show call makes its popup from a prefab under
/// popupsParent, or takes a panel the caller made, and queues it; the first in the queue is brought
/// in, and once it is dismissed it is destroyed and the next one is brought in.
/// </summary>
[AddComponentMenu("Scripts/UI/PopupsQueueManager")]
public class PopupsQueueManager : SingletonMonoBehavior<PopupsQueueManager>
{
	/// <summary>
	/// Parent of every popup; the manager's own transform when left unset.
	/// </summary>
	public Transform popupsParent;

	/// <summary>
	/// Name of the layer the popups are drawn on.
	/// </summary>
	public string popupsLayer;

	public GameObject okPopupPrefab;
	public GameObject yesNoPopupPrefab;
	public GameObject okCancelPopupPrefab;
	public GameObject cancelPopupPrefab;
	public GameObject autoMatchStatusPopUpPrefab;
	public GameObject itemPopupPrefab;
	public GameObject brotherhoodHirePopupPrefab;
	public GameObject beginnersPackPopupPrefab;
	public GameObject collectionPopupPrefab;
	public GameObject levelUpPopupPrefab;

	/// <summary>
	/// The item a brotherhood hire is sold as; its price is set to the hire's price each time.
	/// </summary>
	public ItemData brotherhoodHireItem;

	/// <summary>
	/// Popups waiting to be shown; the first one is the one on screen.
	/// </summary>
	private List<ControlStateController> popups = new List<ControlStateController>();

	/// <summary>
	/// The last cancel popup shown, for DismissCancelPopup.
	/// </summary>
	private CancelPopup cancelPopup;

	public override void Awake()
	{
		base.Awake();
		if (popupsParent == null)
		{
			popupsParent = transform;
		}
	}

	private void Update()
	{
		if (popups.Count == 0)
		{
			return;
		}

		// The popup on screen is done once its dismiss has played out, or when it was destroyed
		// from outside.
		ControlStateController active = popups[0];
		if (active == null || active.State == ControlStateController.ControlState.Inactive)
		{
			popups.RemoveAt(0);
			if (active != null)
			{
				Destroy(active.gameObject);
			}
			BringInFirst();
		}
	}

	/// <summary>
	/// True when no popup is on screen or waiting.
	/// </summary>
	public bool IsEmpty()
	{
		return popups.Count == 0;
	}

	/// <summary>
	/// The controller of the popup on screen, or null.
	/// </summary>
	public ControlStateController GetActivePopup()
	{
		return popups.Count > 0 ? popups[0] : null;
	}

	/// <summary>
	/// Queues a panel the caller made and put under popupsParent; it is destroyed once dismissed.
	/// </summary>
	public void ShowPopup(ControlStateController popup)
	{
		popups.Add(popup);
		if (popups.Count == 1)
		{
			BringInFirst();
		}
	}

	/// <summary>
	/// A message with one button. The back key answers it as the button does.
	/// </summary>
	public void ShowOkPopup(string message, YesNoPopup.OnYesPressed okEvent = null)
	{
		YesNoPopup popup = Create<YesNoPopup>(okPopupPrefab);
		popup.Init(message, okEvent, okEvent != null ? new YesNoPopup.OnNoPressed(okEvent) : null, null);
		Show(popup);
	}

	/// <summary>
	/// A question; userData is handed to whichever handler the answer fires.
	/// </summary>
	public YesNoPopup ShowYesNoPopup(string message, YesNoPopup.OnYesPressed yesEvent, YesNoPopup.OnNoPressed noEvent = null, object userData = null)
	{
		YesNoPopup popup = Create<YesNoPopup>(yesNoPopupPrefab);
		popup.Init(message, yesEvent, noEvent, userData);
		Show(popup);
		return popup;
	}

	/// <summary>
	/// A confirmation with OK and Cancel buttons; the cancel handler comes first, then the OK one.
	/// </summary>
	public void ShowOkCancelPopup(string message, YesNoPopup.OnNoPressed cancelEvent, YesNoPopup.OnYesPressed okEvent, object userData)
	{
		YesNoPopup popup = Create<YesNoPopup>(okCancelPopupPrefab);
		popup.Init(message, okEvent, cancelEvent, userData);
		Show(popup);
	}

	/// <summary>
	/// A black market item from the popup prefab that suits it; both handlers get the item.
	/// </summary>
	public void ShowItemBuyPopup(ItemData item, GameObject popupPrefab, YesNoPopup.OnYesPressed yesEvent, YesNoPopup.OnNoPressed noEvent)
	{
		ItemBuyConfirmPopup popup = Create<ItemBuyConfirmPopup>(popupPrefab);
		popup.Init(item, yesEvent, noEvent);
		Show(popup);
	}

	/// <summary>
	/// An item just received; statBonus marks armor that raises a stat.
	/// </summary>
	public void ShowItemPopup(ItemData item, bool statBonus, YesNoPopup.OnYesPressed yesEvent, YesNoPopup.OnNoPressed noEvent)
	{
		WrapupV2ItemPopup popup = Create<WrapupV2ItemPopup>(itemPopupPrefab);
		popup.Init(item, statBonus, false, yesEvent, noEvent);
		Show(popup);
	}

	/// <summary>
	/// The details of an item, in the item popup.
	/// </summary>
	public void ShowInfoPopup(ItemData item, bool statBonus, YesNoPopup.OnYesPressed yesEvent = null, YesNoPopup.OnNoPressed noEvent = null)
	{
		WrapupV2ItemPopup popup = Create<WrapupV2ItemPopup>(itemPopupPrefab);
		popup.Init(item, statBonus, true, yesEvent, noEvent);
		Show(popup);
	}

	/// <summary>
	/// Offers a paid hire at the given price; the yes handler gets the hire item.
	/// </summary>
	public void ShowBrotherhoodHirePopup(GameCurrency price, YesNoPopup.OnYesPressed yesEvent)
	{
		brotherhoodHireItem.buyPrice = price;
		BrotherhoodHirePopup popup = Create<BrotherhoodHirePopup>(brotherhoodHirePopupPrefab);
		popup.Init(brotherhoodHireItem, yesEvent);
		Show(popup);
	}

	public void ShowBeginnersPackPopup()
	{
		BeginnersPackPopup popup = Create<BeginnersPackPopup>(beginnersPackPopupPrefab);
		Show(popup);
	}

	public void ShowCollectionPopup(CollectionData collection, Action<object> closeEvent = null)
	{
		CollectionCompletePopup popup = Create<CollectionCompletePopup>(collectionPopupPrefab);
		popup.Init(collection, closeEvent);
		Show(popup);
	}

	/// <summary>
	/// level is zero-based, as the profile keeps it.
	/// </summary>
	public void ShowLevelUpPopup(int level, Action closeEvent = null)
	{
		LevelUpPopup popup = Create<LevelUpPopup>(levelUpPopupPrefab);
		popup.Init(level, closeEvent);
		Show(popup);
	}

	public AutoMatchStatusPopUp ShowAutoMatchStatusPopUp(string message, AutoMatchStatusPopUp.OnCancelPressed cancelEvent, object userData = null)
	{
		AutoMatchStatusPopUp popup = Create<AutoMatchStatusPopUp>(autoMatchStatusPopUpPrefab);
		popup.Init(message, cancelEvent, userData);
		Show(popup);
		return popup;
	}

	/// <summary>
	/// A wait message with a cancel button, until the player cancels or DismissCancelPopup is called.
	/// </summary>
	public void ShowCancelPopup(string message, CancelPopup.OnCancelPressed cancelEvent = null, object userData = null)
	{
		CancelPopup popup = Create<CancelPopup>(cancelPopupPrefab);
		popup.Init(message, cancelEvent, userData);
		Show(popup);
		cancelPopup = popup;
	}

	/// <summary>
	/// Puts away the last cancel popup without calling its handler; one still waiting in the queue
	/// is dropped.
	/// </summary>
	public void DismissCancelPopup()
	{
		if (cancelPopup == null)
		{
			return;
		}

		ControlStateController control = cancelPopup.GetComponent<ControlStateController>();
		if (control == GetActivePopup())
		{
			cancelPopup.Dismiss();
		}
		else
		{
			popups.Remove(control);
			Destroy(cancelPopup.gameObject);
		}
		cancelPopup = null;
	}

	private T Create<T>(GameObject prefab) where T : Component
	{
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.parent = popupsParent;
		go.transform.localPosition = Vector3.zero;
		int layer = LayerMask.NameToLayer(popupsLayer);
		if (layer >= 0)
		{
			NGUITools.SetLayer(go, layer);
		}
		return go.GetComponent<T>();
	}

	private void Show(Component popup)
	{
		ShowPopup(popup.GetComponent<ControlStateController>());
	}

	private void BringInFirst()
	{
		// A popup dismissed while it waited (a purchase's progress panel whose store answered at
		// once) plays out its dismiss where it is, and is not brought in.
		while (popups.Count > 0 && (popups[0] == null || popups[0].State == ControlStateController.ControlState.Dismiss))
		{
			popups.RemoveAt(0);
		}
		if (popups.Count > 0)
		{
			popups[0].BringIn();
		}
	}
}
