using UnityEngine;

[AddComponentMenu("Scripts/Animation/StateTransitionRandom")]
/// <summary>
/// Requires a state controller on the object with the specified origin state name and a gameobject from the destination state name.
/// </summary>
public class StateTransitionRandom : MonoBehaviour 
{
	[System.Serializable]
	public class RandomState
	{
		//Options for state transition with state controller or any other contoller that uses states
		public string stateName;
		/// <summary>
		/// Chance in the range 0 to 1 that this entry is taken when the roll lands on it; 0 or less
		/// makes it never chosen.
		/// </summary>
		public float probability;
		
		[HideInInspector]
		public int stateIndex;
	}

	//Options for state transition with state controller or any other contoller that uses states
	public string originStateName;
	public RandomState[] destinationStates;

	//If transition should happen once and the component should not be allowed to run again.
	public bool disableOnTransition = true;

	private StateController stateController;
	private int stateIndexOrigin = -1;
	
	private void Start()
	{
		stateController = GetComponent<StateController>();
		
		if(stateController == null)
		{
			GameDebug.LogWarning("Cannot find StateController for StateTransition. Name = " + name);
			return;
		}

		bool valid = true;
	
		if(destinationStates == null)
		{
			valid = false;
		}
		else
		{
			//Get the indexes of the state names for comparing (more efficient than string comparison every frame)
			bool validIndex = false;
			
			foreach(RandomState randState in destinationStates)
			{
				if(randState != null)
				{
					if(originStateName == randState.stateName)
					{
						GameDebug.LogWarning("Origin State and Destination State are the same, the state will be recalled.");
					}
					
					randState.stateIndex = stateController.GetStateIndexWithWarning(randState.stateName, "StateTransitionRandom");

					// At least one entry must resolve to a real state with positive probability,
					// or the loop in OnOriginStateComplete would never end.
					if(randState.stateIndex != -1 && randState.probability > 0f)
					{
						validIndex = true;
					}
				}
			}
			
			//Setup Delegate for StateCompleteDelegate if the origin state has a behavior that invokes that
			if(!validIndex)
			{
				valid = false;
			}

			stateIndexOrigin = stateController.GetStateIndexWithWarning(originStateName, "StateTransition");
			if(stateIndexOrigin != -1 && valid)
			{
				// Only a valid setup registers here; an invalid setup clears the origin index so
				// OnEnable does not re-add the listener either.
				stateController.AddStateCompleteListener(stateIndexOrigin, OnOriginStateComplete);
			}
			else
			{
				stateIndexOrigin = -1;
			}
		}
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
		//Get random Random state index and loop through until we get one that has valid values and succeeds probability check
		bool goodState = false;
		
		// Starts at a random entry and walks forward cyclically, rolling each one against its
		// probability until one passes.
		int index = Random.Range(0, destinationStates.Length);
		RandomState state = null;

		while(!goodState)
		{
			state = destinationStates[index];
			
			if(state != null && state.stateIndex != -1)
			{
				// Random.value can equal 1, so a probability of 1 always passes and 0 can still
				// pass on a roll of exactly 0.
				if(Random.value <= state.probability)
				{
					StateController.ReturnState result = stateController.SetStateActive(state.stateIndex);
					
					if(result == StateController.ReturnState.StateNotFound)
					{
						GameDebug.LogWarning("StateTransition failed! State is invalid index = " + state.stateIndex);
					}
					
					goodState = true;
				}
			}
			
			// Wraps back to 0 after the last entry; for example, with 3 entries index 2 becomes 0.
			index = ++index % destinationStates.Length;	//this should be good even if we reach the end.
		}
		
		if(disableOnTransition)
		{
			enabled = false;
		}
	}
}
