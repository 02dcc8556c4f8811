using UnityEngine;

[AddComponentMenu("Scripts/Animation/StateTransition")]
/// <summary>
/// Requires a state controller on the object with the specified origin state name and a gameobject from the destination state name.
/// </summary>
public class StateTransition : MonoBehaviour 
{
	//Options for state transition with state controller or any other contoller that uses states
	public string originStateName;
	public string destinationStateName;

	//If transition should happen once and the component should not be allowed to run again.
	public bool disableOnTransition = true;

	private StateController stateController;
	/// <summary>
	/// Index of the origin state; the complete listener is only registered while it is not -1.
	/// </summary>
	private int stateIndexOrigin;
	private int stateIndexDestination;
	
	private void Start()
	{
		stateController = GetComponent<StateController>();
		
		if(stateController == null)
		{
			GameDebug.LogWarning("Cannot find StateController for StateTransition. Name = " + name);
			return;
		}

		if(originStateName == destinationStateName)
		{
			GameDebug.LogWarning("Origin State and Destination State are the same, the state will be recalled.");
		}

		//Get the indexes of the state names for comparing (more efficient than string comparison every frame)
		stateIndexOrigin = stateController.GetStateIndexWithWarning(originStateName, "StateTransition");
		
		//Setup Delegate for StateCompleteDelegate if the origin state has a behavior that invokes that
		if(stateIndexOrigin != -1)
		{
			// OnEnable runs before Start, so on first enable the listener is added only here;
			// later re-enables add it in OnEnable.
			stateController.AddStateCompleteListener(stateIndexOrigin, OnOriginStateComplete);
		}

		//Get destination state index
		stateIndexDestination = stateController.GetStateIndexWithWarning(destinationStateName, "StateTransition");
	}

	//In case we're using a pool and reinitializing this object, make sure to put the listener back on it
	private void OnEnable()
	{
		if(stateController != null && stateIndexOrigin != -1)
		{
			stateController.AddStateCompleteListener(stateIndexOrigin, OnOriginStateComplete);
		}
	}

	//Have to clean out the listener, for pooling objects and for safety
	private void OnDisable()
	{
		if(stateController != null && stateIndexOrigin != -1)
		{
			stateController.RemoveStateCompleteListener(stateIndexOrigin, OnOriginStateComplete);
		}
	}
	
	private void OnOriginStateComplete()
	{
		// Runs with whatever index Start resolved; -1 is passed through and reported by the
		// controller as an invalid state.
		StateController.ReturnState result = stateController.SetStateActive(stateIndexDestination);
		
		if(result == StateController.ReturnState.StateNotFound)
		{
			GameDebug.LogWarning("StateTransition failed! State is invalid index = " + stateIndexDestination);
		}
		
		if(disableOnTransition)
		{
			// Disabling also runs OnDisable, which removes the listener, so the transition fires
			// at most once.
			enabled = false;
		}
	}
}
