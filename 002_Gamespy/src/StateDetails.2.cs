using System;
using UnityEngine;

/// <summary>
/// Serializable lets Unity save and show these public fields when this class is nested in a
/// component.
/// </summary>
[Serializable]
public class StateDetails
{
    public string stateName;                    // leave empty for idle, otherwise the anim to trigger
    public BodyPartDetails[] bodyPart;
    public bool loop;
    public bool requiresAllBodyParts;
    public float stateTimeOut;                  // the max time a state can active for, set to zero to disable timeout
    public StateActionDetails stateStart;       // the action to perform when the state begins
    public StateActionDetails stateComplete;    // the action to perform when the anim state ends
    public StateCustomActionDetails[] stateCustom;
    // script variables (not editable)
    [NonSerialized]
    public bool active;
    [NonSerialized]
    public float duration;
    [NonSerialized]
    public float timeOutTimer;
    [NonSerialized]
    public StateController.StateBeginDelegate stateBeginListeners;
    [NonSerialized]
    public StateController.StateCompleteDelegate stateCompleteListeners;
    [NonSerialized]
    public float time;
    /// <summary>
    /// Unity skips this field when saving, so each new instance starts at 1 from the initializer.
    /// </summary>
    [NonSerialized]
    public float speed = 1f;
}
