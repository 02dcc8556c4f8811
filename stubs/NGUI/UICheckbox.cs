// Stand-in for NGUI 2.x UICheckbox: a checkbox or, with a radioButtonRoot, a radio button; a change sends functionName with the new state to eventReceiver.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public bool startsChecked = true;
	/// <summary>Checkboxes under the same root form a group of which one at most is checked.</summary>
	public Transform radioButtonRoot;

	bool mChecked = true;
	bool mStarted = false;

	/// <summary>
	/// Setting it sends functionName(state) to eventReceiver when the state changes (once started);
	/// a radio button can't be unchecked this way, only by checking another of its group.
	/// </summary>
	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (radioButtonRoot == null || value || !mStarted)
				Set(value);
		}
	}

	void Start()
	{
		if (eventReceiver == null)
			eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick()
	{
		if (enabled)
			isChecked = !isChecked;
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
			return;
		}
		if (mChecked == state)
			return;
		if (radioButtonRoot != null && state)
		{
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot)
					cb.Set(false);
		}
		mChecked = state;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
	}
}
