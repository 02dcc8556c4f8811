/*
 * Exposes three read-only variables for one body part of the owning state machine's active state:
 * playback time, time remaining and a completion flag. The body part's index within the active
 * state is cached, refreshed on enable and on each state change the owner reports, and reset to -1
 * on disable. While the index is -1, every value query returns false. Names, indices and types
 * come from the enum, and anything outside its range falls through to the base class.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Animation/AnimationStateBehavior")]
public class AnimationStateBehavior : StateBehavior {
	
	protected enum AnimationStateVariables {
		PlaybackTime,
		TimeRemaining,
		Complete,
		/// <summary>
		/// VariableCount is the number of entries above it, not a variable, so new variables must
		/// be added before it.
		/// </summary>
		VariableCount,
	}
	
	public Transform bodyPart;
	/// <summary>
	/// -1 means the body part is not in the active state or this behaviour is disabled.
	/// </summary>
	int bodyPartIndex = -1;
	
	public override int ExposedVariablesCount {
		get {return (int)AnimationStateVariables.VariableCount;}
	}
	
	void Start() {
		if (ownerSM != null) {
			ownerSM.AddStateChangedListener(OnStateChanged);
		}
	}
	
	void OnEnable() {
		FindBodyPartIndexInActiveState();
	}
	
	void OnDisable() {
		bodyPartIndex = -1;
	}
	
	void OnStateChanged() {
		// Skipped while disabled so the -1 set by OnDisable is not overwritten.
		if (enabled) {
			FindBodyPartIndexInActiveState();
		}
	}
	
	void FindBodyPartIndexInActiveState() {
		bodyPartIndex = ownerSM != null ? ownerSM.FindBodyPartIndexInActiveState(bodyPart) : -1;
	}
	
	public override string GetVariableName (int index)
	{
		if (index >= 0 && index < (int)AnimationStateVariables.VariableCount) {
			return ((AnimationStateVariables)index).ToString();
		}
		
		return base.GetVariableName(index);
	}
	
	/** Get the variable that matches the specified name */
	public override int GetVariableIndex (string variableName)
	{
		for (int i = 0; i < (int)AnimationStateVariables.VariableCount; ++i) {
			if (((AnimationStateVariables)i).ToString() == variableName)
				return i;
		}
		
		return base.GetVariableIndex(variableName);
	}
	
	/** Get the type of the variable at the specified index in this behavior */
	public override Type GetVariableType (int index)
	{
		switch ((AnimationStateVariables)index) {
		case AnimationStateVariables.Complete:
			return typeof(int);
		
		case AnimationStateVariables.PlaybackTime:
		case AnimationStateVariables.TimeRemaining:
			return typeof(float);
		
		default:
			return base.GetVariableType(index);
		}
	}
	
	/** Get the value of a numeric variable from an outside object */
	public override bool GetNumericVariableValue (int index, out float numericValue)
	{
		numericValue = 0;
		// This returns false before the switch, so base-class variables are also unavailable while
		// the index is -1.
		if (bodyPartIndex == -1)
			return false;
		
		switch ((AnimationStateVariables)index) {
		case AnimationStateVariables.PlaybackTime:
			numericValue = ownerSM.ActiveState.bodyPart[bodyPartIndex].GetPlaybackTime();
			return true;
		
		case AnimationStateVariables.TimeRemaining:
			numericValue = ownerSM.ActiveState.bodyPart[bodyPartIndex].GetPlaybackTimeRemaining();
			return true;
			
		default:
			return base.GetNumericVariableValue(index, out numericValue);
		}
	}
	
	/** Get the value of a numeric variable from an outside object */
	public override bool GetNumericVariableValue (int index, out int numericValue)
	{
		numericValue = 0;
		if (bodyPartIndex == -1)
			return false;
		
		switch ((AnimationStateVariables)index) {
		case AnimationStateVariables.Complete:
			// Inverted, so Complete reads 1 once the animation has stopped and 0 while it plays.
			numericValue = ownerSM.ActiveState.bodyPart[bodyPartIndex].IsAnimationPlaying() ? 0 : 1;
			return true;
			
		default:
			return base.GetNumericVariableValue(index, out numericValue);
		}
	}
}
