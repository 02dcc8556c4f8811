/*
 * Describes what happens at one point of a state: GameObjects to activate or deactivate,
 * behaviours to enable or disable, and audio entries to play or stop. Execute applies these in
 * that order. Audio indices refer to the owning StateController's Audio array, so stateController
 * must be set before Execute; StateController.Awake sets it. The resize helpers keep existing
 * entries while growing or shrinking an array.
 */
using UnityEngine;

[System.Serializable()]
public class StateActionDetails {
	public GameObject[] activateObject;
	public GameObject[] deactivateObject;
	public Behaviour[] activateComponents;
	public Behaviour[] deactivateComponents;
	public int[] activateAudioIndex;
	public int[] deactivateAudioIndex;

	[System.NonSerialized()]
	public StateController stateController;
	
	/// <summary>
	/// The audio index arrays are left untouched.
	/// </summary>
	public void Init() {
		activateObject = new GameObject[0];
		deactivateObject = new GameObject[0];
		
		activateComponents = new Behaviour[0];
		deactivateComponents = new Behaviour[0];
	}
	
	/// <summary>
	/// Replaces the referenced array with a new one. For example, resizing 3 entries to 5 keeps all
	/// 3 and adds two nulls, while resizing to 2 keeps the first two.
	/// </summary>
	public void ResizeObjectArray(ref GameObject[] objs, int newSize) {
		if (objs.Length == newSize) {
			return;
		}
		
		GameObject[] newObjs = new GameObject[newSize];
		if (newSize > objs.Length) {
			objs.CopyTo(newObjs, 0);
		} else {
			for (int i = 0; i < newObjs.Length; ++i) {
				newObjs[i] = objs[i];
			}
		}
		
		objs = new GameObject[newObjs.Length];
		newObjs.CopyTo(objs,0);
	}
	
	public void ResizeBehaviourArray(ref Behaviour[] behaviors, int newSize) {
		if (behaviors.Length == newSize) {
			return;
		}
		
		Behaviour[] newBehaviours = new Behaviour[newSize];
		if (newSize > behaviors.Length) {
			behaviors.CopyTo(newBehaviours, 0);
		} else {
			for (int i = 0; i < newBehaviours.Length; ++i) {
				newBehaviours[i] = behaviors[i];
			}
		}
		
		behaviors = new Behaviour[newBehaviours.Length];
		newBehaviours.CopyTo(behaviors,0);
	}
	
	public void Execute() {
		SetActiveOnObjects(true, activateObject);
		// Deactivation runs after activation, so an object listed in both ends up inactive.
		SetActiveOnObjects(false, deactivateObject);
		
		SetEnabledOnComponents(true, activateComponents);
		SetEnabledOnComponents(false, deactivateComponents);
		
		for (int i = 0; i < activateAudioIndex.Length; ++i)
		{
			AudioPlayer.Instance.PlayAudioClip(ref stateController.Audio[activateAudioIndex[i]]);
		}
		
		for (int i = 0; i < deactivateAudioIndex.Length; ++i)
		{
			AudioPlayer.Instance.StopAudioClip(ref stateController.Audio[deactivateAudioIndex[i]]);
		}
	}
	
	public void SetActiveOnObjects(bool active, GameObject[] objects) {
		for (int i = 0; i < objects.Length; ++i) {
			// Null entries are skipped.
			if (objects[i] != null) {
				objects[i].SetActive(active);
			}
		}
	}
	
	public void SetEnabledOnComponents(bool enabled, Behaviour[] components) {
		for (int i = 0; i < components.Length; ++i) {
			if (components[i] != null) {
				components[i].enabled = enabled;
			}
		}
	}
}
