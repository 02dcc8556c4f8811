using UnityEngine;

using GServe.Missions;
using GServe.Data;


/// <summary>
/// Component designed for InteractiveProps that are to be saved
/// </summary>
[RequireComponent(typeof(InteractiveProp))]
public class SaveableInteractiveProp : SaveableEntityBehavior {

	// data
	private int id;
	private InteractiveProp target;


	protected void Awake() {
		
		base.Awake();
		
		// The id comes from position, so moving a saved prop in the scene breaks matching with
		// older saves.
		id = IdFromPos();
		target = GetComponent<InteractiveProp>();
	}

	/// <summary>
	/// Overriding the SaveableEntityBehavior to handle the custom id schema for SaveableInteractiveProps.
	/// </summary>
	public override int Id () {
		return id;
	}

	public override void LoadMissionProgress (WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error) {
		
		// Missing health loads as 0, so that prop is treated as destroyed.
		target.Health = GServeUtil.GetFloatMetaAttributeValue("Health", attr, 0, ref error);

		if (target.Health <= 0) {
			// Props loaded with no health are removed at load time, matching their destroyed
			// state.
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(this.gameObject);
		}
	}
	
	public override void SaveMissionProgress (WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error) {

		GServeUtil.SetFloatMetaAttributeValue("Health", target.Health, attr, ref error);
	}
}
