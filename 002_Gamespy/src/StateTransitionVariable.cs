using UnityEngine;
using System.Reflection;
using System;

[AddComponentMenu("Scripts/Animation/StateTransitionVariable")]
/// <summary>
/// Requires a state controller on the object with the specified destination state name.
/// Transition to state when a float field of the Actor on this object crosses the threshold.
/// </summary>
public class StateTransitionVariable : MonoBehaviour 
{
	//Options for state transition with state controller or any other contoller that uses states
	public string destinationStateName;
	public string variableName;
	public float threshold;
	/// <summary>
	/// Comparisons include the threshold itself, for example threshold 5 with lessThan triggers at
	/// a value of exactly 5.
	/// </summary>
	public bool lessThan;					//	If less than, then value has to be lower than threshold. Else, value should be greater than threshold

	//Disable after transition
	public bool disableOnTransition = true;
	
	private StateController stateController;
	private Actor script;
	
	private int stateIndexDestination;
	private System.Type t;
	private FieldInfo FI;

	private void Start()
	{
		stateController = GetComponent<StateController>();
		
		if(stateController == null)
		{
			GameDebug.LogWarning("Cannot find StateController for StateTransitionTargetProximity. Name = " + name);
			return;
		}
	
		//Get destination state index
		stateIndexDestination = stateController.GetStateIndexWithWarning(destinationStateName, "StateTransition");

		script = GetComponent<Actor>();
		if(script == null)
		{
			GameDebug.LogWarning("Cannot find Actor script for StateTransitionVariable. Name = " + name);
			return;
		}

		//get the type and fieldinfo #
		t = script.GetType();
		// Only public instance fields are found; a missing name leaves FI null, and Update then
		// does nothing.
		FI = t.GetField(variableName);
	}

	private void Update()
	{
		if(script != null)
		{
			//Check for null value which sometimes gets filled by scripts even with design that says back
			if(FI == null)
			{
				return;
			}
			
			// The field must hold a float; the unbox throws for int or other field types.
			float value = (float)FI.GetValue(script);
			bool valueCompare = lessThan ? (value <= threshold) : (value >= threshold);

			if(valueCompare)
			{
				if(!stateController.IsStateActive(stateIndexDestination))
				{
					StateController.ReturnState result = stateController.SetStateActive(stateIndexDestination);
					if(result == StateController.ReturnState.StateNotFound)
					{
						GameDebug.LogWarning("StateTransition failed! State is invalid index = " + stateIndexDestination);
					}
					
					if(disableOnTransition)
					{
						enabled = false;
					}
				}
			}	
		}
	}
}
