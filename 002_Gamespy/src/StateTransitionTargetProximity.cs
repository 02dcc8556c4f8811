using UnityEngine;

[AddComponentMenu("Scripts/Animation/StateTransitionTargetProximity")]
/// <summary>
/// Requires a state controller on the object with the specified destination state name.
/// Transition to state if target is within proximity.
/// Target can be set through a targeting interface or a gameobject reference.
/// </summary>
public class StateTransitionTargetProximity : MonoBehaviour 
{
	//Options for state transition with state controller or any other contoller that uses states
	public string destinationStateName;
	
	//Targeting Interface to get target in script
	public TargetingBehaviorInterface targetingInterface;

	//Target in case not using Interface
	public Transform target;

	//Proximity value. How close does the target need to be before state changes
	public float proximity = 1f;

	//Disable after transition
	public bool disableOnTransition = true;
	
	/// <summary>
	/// Stays null if the object has no StateController; the component then disables itself in Start.
	/// </summary>
	private StateController stateController;
	private int stateIndexDestination;

	private void Start()
	{
		stateController = GetComponent<StateController>();
		
		if(stateController == null)
		{
			GameDebug.LogWarning("Cannot find StateController for StateTransitionTargetProximity. Name = " + name);
			enabled = false;
			return;
		}

		//Have to have SOME type of target
		if(targetingInterface == null && target == null)
		{
			// With neither target source set, the component turns itself off and never checks
			// distance.
			enabled = false;
		}
		else
		{
			//Get destination state index
			stateIndexDestination = stateController.GetStateIndexWithWarning(destinationStateName, "StateTransitionTargetProximity");
		}
	}

	private void Update()
	{
		// Update returns early when the target has been destroyed since Start, so no
		// transition fires without a target.
		float proximityCheck = 0.0f;
		if(targetingInterface != null)
		{
			//Have to have SOME type of target
			proximityCheck = targetingInterface.DistanceToTarget;
		}
		else if(target != null)
		{
			proximityCheck = (target.position - transform.position).magnitude;
		}
		else
		{
			return;
		}
		
		if(proximityCheck < proximity)
		{
			// Avoids restarting the destination state each frame while the target stays close.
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
