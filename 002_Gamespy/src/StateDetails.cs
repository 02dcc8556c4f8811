/*
 * Holds one state's configuration for StateController together with its runtime values.
 */
using UnityEngine;

[System.Serializable()]
public class StateDetails {
	public string stateName;
	
	public StateActionDetails stateStart;
	public StateActionDetails stateComplete;
	
	public BodyPartDetails[] bodyPart;
	
	public StateCustomActionDetails[] stateCustom;
	/// <summary>
	/// A non-zero value keeps the state active for that many seconds regardless of animation
	/// playback.
	/// </summary>
	public float stateTimeOut;
	
	public bool loop;
	public bool active;
	
	public bool requiresAllBodyParts = true;
	
	/// <summary>
	/// Runtime values are not serialized. SetStateActive reloads timeOutTimer and zeroes time when
	/// the state was inactive.
	/// </summary>
	[System.NonSerialized()]
	public float speed;
	[System.NonSerialized()]
	public float time;
	[System.NonSerialized()]
	public float duration;
	[System.NonSerialized()]
	public float timeOutTimer;
	
	[System.NonSerialized()]
	public StateController.StateBeginDelegate stateBeginListeners;
	[System.NonSerialized()]
	public StateController.StateCompleteDelegate stateCompleteListeners;
}
