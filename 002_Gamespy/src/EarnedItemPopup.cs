/*
 * Hosts an earned item. Init parents the given object under the popup at unit scale and hides the
 * popup at once through its ControlStateController, and a click dismisses it while it is active or
 * bringing in.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/EarnedItemPopup")]

public class EarnedItemPopup : MonoBehaviour 
{
	
	GameObject item;		 
	ControlStateController stateController;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	public void Init( GameObject newItem ) 
	{
		// Looked up lazily in both Init and OnClick; the component must sit on the same object.
		if (stateController == null) {
						stateController = GetComponent<ControlStateController> () as ControlStateController;
				}
		
		this.item = newItem;
		item.transform.parent = this.gameObject.transform;
		item.transform.localScale = new Vector3(1,1,1);
		stateController.DismissImmediate();
	}
	
	void BringInFinished()
	{
	}
	
	void DismissFinished()
	{
	}
	
	void OnClick()
	{
		if (stateController == null) {
						stateController = GetComponent<ControlStateController> () as ControlStateController;
				}
		
		if (stateController.State == ControlStateController.ControlState.Active || 
			stateController.State == ControlStateController.ControlState.BringIn ) 
		{
			stateController.Dismiss();
		}
	}
}
