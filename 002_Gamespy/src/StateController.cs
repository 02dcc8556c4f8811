/*
 * Runs a set of named animation states, each playing animations on several body parts with
 * per-part priorities. SetStateActive runs a state's start actions, plays every part not outranked
 * by another active state and notifies begin listeners. Update keeps a state active while any part
 * plays, or while its timeout runs, and fires timed custom actions as the state's time crosses
 * their offsets. When a state ends, its complete actions and listeners run. Awake must run first:
 * it links action details back to this controller, initialises body parts and registers audio.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Animation/StateController")]
public class StateController : MonoBehaviour {
	public StateDetails[] state;
	public MultiAudioObject[] Audio;
	
	public enum ReturnState {
		StateNotFound = -1,
		Success = 0,
		HigherPriorityActive = 1
	}	
	
	public delegate void StateCompleteDelegate();
	public delegate void StateBeginDelegate();
	
	// Use this for initialization
	void Awake () {
		for(int i = 0; i < state.Length; i++)
		{
			state[i].stateStart.stateController = this;
			state[i].stateComplete.stateController = this;
			
			for (int j = 0; j < state[i].stateCustom.Length; ++j)
			{
				state[i].stateCustom[j].details.stateController = this;
			}
			
			for(int j = 0; j < state[i].bodyPart.Length; j++)
			{
				state[i].bodyPart[j].Init();
				
				state[i].duration = Mathf.Max ( state[i].duration, state[i].bodyPart[j].duration );
			}
		}
		
		for (int i = 0; i < Audio.Length; ++i)
		{
			AudioPlayer.Instance.RegisterAudioClip(ref Audio[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
		for(int i = 0; i < state.Length; i++)
		{
	        if(state[i].active)
	        {
				bool isPlaying = false;
				for(int j = 0; j < state[i].bodyPart.Length; j++)
				{
					if (state[i].bodyPart[j].IsAnimationPlaying())
					{
						isPlaying = true;
						break;
					}
				}
				
				// A non-zero timeout replaces the playback check. With stateTimeOut 2, the state
				// stays active for 2 seconds whether or not its animations play.
				if (state[i].stateTimeOut != 0)
				{
					state[i].timeOutTimer -= Time.deltaTime;
					isPlaying = state[i].timeOutTimer > 0;
				}
				
				if(isPlaying)
				{
					// Each custom action fires on the frame where time passes its offset. For
					// example, offset 0.5 fires when time goes from 0.48 to 0.51, and offset 0
					// fires on the first playing frame.
					float prevTime = state[i].time;
					state[i].time += Time.deltaTime;
					
					for (int j = 0; j < state[i].stateCustom.Length; ++j)
					{
						// time is in "the zone"
						if (prevTime <= state[i].stateCustom[j].startTimeOffset && state[i].time > state[i].stateCustom[j].startTimeOffset)
						{
							state[i].stateCustom[j].details.Execute();
						}
					}
				}
				else
				{
					SetStateInactive(i);
	     		}
			}
		}
	}
	
	/// <summary>
	/// Clears active flags without running complete actions or listeners.
	/// </summary>
	void OnDisable() {
		for (int i = 0; i < state.Length; ++i) {
			state[i].active = false;
		}
	}
	
	public int GetStateIndex(string stateName)
	{
		for(int i = 0; i < state.Length; i++)
		{
			if(state[i].stateName == stateName)
			{
				return i;
			}
		}
		// -1 when no state matches; with duplicate names the first match wins.
		return -1;
	}
	
	public int GetStateIndexWithWarning(string stateName, string caller, bool warning = true)
	{
		int stateIndex = -1;
		
		// An empty name returns -1 without searching; otherwise this behaves like GetStateIndex.
		if (stateName.Length == 0)
		{
			return stateIndex;
		}
		
		stateIndex = GetStateIndex(stateName);
		
		return stateIndex;
	}
	
	public ReturnState SetStateActive(string stateName)
	{
		return SetStateActive(GetStateIndex(stateName));
	}
	
	public ReturnState SetStateActive(int stateIndex)
	{
		// Check to see if state is missing
		if(stateIndex < 0 || stateIndex >= state.Length)
		{
			return ReturnState.StateNotFound;
		}
		
		// Check the priority of the new state.
		if (state[stateIndex].requiresAllBodyParts)
		{
			// The whole state is refused if any part is strictly outranked on its transform. For
			// example, part priority 2 against an active 3 gives HigherPriorityActive, while equal
			// priorities pass.
			for (int bodyPartIndex = 0; bodyPartIndex < state[stateIndex].bodyPart.Length; bodyPartIndex++)
			{
				int currentPriority = GetActivePriority(stateIndex, state[stateIndex].bodyPart[bodyPartIndex].bodyPart);
				if (state[stateIndex].bodyPart[bodyPartIndex].priority < currentPriority)
				{
					return ReturnState.HigherPriorityActive;
				}
			}
		}
		
		// Call the state start event if this state wasn't active already.
		if (!state[stateIndex].active)
		{
			state[stateIndex].stateStart.Execute();
			state[stateIndex].time = 0.0f;
		}
		
		state[stateIndex].active = true;
		state[stateIndex].timeOutTimer = state[stateIndex].stateTimeOut;
		
		// Start playing all animations on this state.
		for(int i = 0; i < state[stateIndex].bodyPart.Length; i++)
		{
			BodyPartDetails currentPart = state[stateIndex].bodyPart[i];
			int currentPriority = GetActivePriority(stateIndex, currentPart.bodyPart);
			// Parts outranked in a state that does not require all parts are simply not played;
			// equal priority takes over the Animation.
			if (currentPart.priority >= currentPriority)
			{
				currentPart.PlayAnimation(state[stateIndex].loop);
			}
		}
		
		// Begin listeners fire on every successful call, including reactivation.
		if (state[stateIndex].stateBeginListeners != null)
		{
			state[stateIndex].stateBeginListeners();
		}
		
		return ReturnState.Success;
	}
	
	public void SetStateInactive(string stateName)
	{
		SetStateInactive(GetStateIndex(stateName));
	}
	
	public void SetStateInactive(int stateIndex)
	{
		// Inactive or out-of-range states are ignored, so complete actions run once per
		// activation.
		if( stateIndex >= 0 && stateIndex < state.Length && state[stateIndex].active )
		{
			state[stateIndex].active = false;
			
			state[stateIndex].stateComplete.Execute();
			
			if (state[stateIndex].stateCompleteListeners != null)
			{
				state[stateIndex].stateCompleteListeners();
			}
		}
	}
	
	/// <summary>
	/// Returns the highest priority on this transform among active states other than
	/// currentStateIndex, or -1 when there is none. This means a priority of 0 or higher always
	/// wins an uncontested part.
	/// </summary>
	int GetActivePriority(int currentStateIndex, Transform bodyPart)
	{
		int currentPriority = -1;
		
		for(int i = 0; i < state.Length; i++)
		{
			if (i != currentStateIndex && state[i].active)
			{
				for(int k = 0; k < state[i].bodyPart.Length; k++)
				{
					if (bodyPart == state[i].bodyPart[k].bodyPart && currentPriority < state[i].bodyPart[k].priority)
					{
						currentPriority = state[i].bodyPart[k].priority;
					}
				}
			}
		}
		
		return currentPriority;
	}
	
	public bool SetStateSpeed(string stateName, float speed)
	{
		return SetStateSpeed(GetStateIndex(stateName), speed);
	}
	
	public bool SetStateSpeed(int stateIndex, float speed)
	{
		if (stateIndex >= 0 && stateIndex < state.Length)
		{
			state[stateIndex].speed = speed;
			for(int i = 0; i < state[stateIndex].bodyPart.Length; ++i)
			{
				// Parts with a non-zero override speed keep their own speed.
				state[stateIndex].bodyPart[i].SetPlaybackSpeed(speed);
			}
			
			return true;
		}
		
		return false;
	}
	
	public bool SetStateDuration(string stateName, float duration)
	{
		return SetStateDuration(GetStateIndex(stateName), duration);
	}
	
	public bool SetStateDuration(int stateIndex, float duration)
	{
		if (stateIndex >= 0 && stateIndex < state.Length)
		{
			// Speed is the state's duration divided by the wanted duration. For example, a
			// 2-second state stretched to 4 seconds gets speed 0.5.
			return SetStateSpeed(stateIndex, state[stateIndex].duration / duration);
		}
		
		return false;
	}
	
	public bool SetActiveStateLoop(int stateIndex, bool loop)
	{
		if (stateIndex >= 0 && stateIndex < state.Length && state[stateIndex].active)
		{
			for(int i = 0; i < state[stateIndex].bodyPart.Length; i++)
			{
				state[stateIndex].bodyPart[i].SetLoopingMode(loop);
			}
			
			return true;
		}
		
		return false;
	}
	
	public bool IsStateActive(string stateName)
	{
		return IsStateActive(GetStateIndex(stateName));
	}
	
	public bool IsStateActive(int stateIndex)
	{
		if(stateIndex >= 0 && stateIndex < state.Length && state[stateIndex].active)
		{
			return true;
		}
		
		return false;
	}
	
	public bool AddStateCompleteListener(string stateName, StateCompleteDelegate del)
	{
		return AddStateCompleteListener(GetStateIndex(stateName), del);
	}
	
	public bool AddStateCompleteListener(int stateIndex, StateCompleteDelegate del)
	{
		if(stateIndex >= 0 && stateIndex < state.Length)
		{
			state[stateIndex].stateCompleteListeners += del;
			
			return true;
		}
		
		return false;
	}
	
	public bool RemoveStateCompleteListener(string stateName, StateCompleteDelegate del)
	{
		return RemoveStateCompleteListener(GetStateIndex(stateName), del);
	}
	
	public bool RemoveStateCompleteListener(int stateIndex, StateCompleteDelegate del)
	{
		if(stateIndex >= 0 && stateIndex < state.Length)
		{
			state[stateIndex].stateCompleteListeners -= del;
			
			return true;
		}
		
		return false;
	}
	
	public bool AddStateBeginListener(string stateName, StateBeginDelegate del)
	{
		return AddStateBeginListener(GetStateIndex(stateName), del);
	}
	
	public bool AddStateBeginListener(int stateIndex, StateBeginDelegate del)
	{
		if(stateIndex >= 0 && stateIndex < state.Length)
		{
			state[stateIndex].stateBeginListeners += del;
			
			return true;
		}
		
		return false;
	}
	
	public bool RemoveStateBeginListener(string stateName, StateBeginDelegate del)
	{
		return RemoveStateBeginListener(GetStateIndex(stateName), del);
	}
	
	public bool RemoveStateBeginListener(int stateIndex, StateBeginDelegate del)
	{
		if(stateIndex >= 0 && stateIndex < state.Length)
		{
			state[stateIndex].stateBeginListeners -= del;
			
			return true;
		}
		
		return false;
	}
		
	public void OverrideAnimationForBodyPart(string bodyPartName, string sourceName, string overrideName, float overrideSpeed)
	{
		BodyPartDetails body = null;
		StateDetails st = null;
		
		for(int i = 0; i <state.Length; i++)
		{
			st = state[i];
			for(int j = 0; j < st.bodyPart.Length; j++)
			{
				body = st.bodyPart[j];
				
				// Matches parts by transform name and configured animation name in every state.
				// Only parts that are playing are restarted; the others pick up the override on
				// their next play.
				if(body.bodyPart.name == bodyPartName)
				{
					if(body.animationName == sourceName)
					{
						bool playing = body.IsAnimationPlaying();
						body.overrideAnimationName = overrideName;
						body.overridePlaybackTime = overrideSpeed;
						
						if(playing)
						{
							body.PlayAnimation(st.loop);
						}
					}
				}
			}
		}
	}
	
	public void ClearAnimationOverrides()
	{
		foreach(StateDetails s in state)
		{
			foreach(BodyPartDetails bp in s.bodyPart)
			{
				bool playing = bp.IsAnimationPlaying();
				bp.overrideAnimationName = null;
				// This value is ignored while the override name is null.
				bp.overridePlaybackTime = 1;
				
				if(playing)
				{
					bp.PlayAnimation(s.loop);
				}
			}
		}
	}
	
	/// <summary>
	/// Restarts every part of active states without checking priorities.
	/// </summary>
	public void PlayAnimations()
	{
		foreach(StateDetails s in state)
		{
			if(s.active)
			{
				foreach(BodyPartDetails bp in s.bodyPart)
				{
					bp.PlayAnimation(s.loop);
				}
			}
		}
	}
	
	public void SetBackPeddling(bool val)
	{
		for(int i = 0; i < state.Length; ++i)
		{
			if (state[i].active)
			{
				for (int j = 0; j < state[i].bodyPart.Length; ++j)
				{					
					// Only the stored direction changes. The new sign takes effect on the next
					// PlayAnimation or SetPlaybackSpeed call.
					if (state[i].bodyPart[j].canBackPeddle == true)
					{
						state[i].bodyPart[j].BackPeddle = val;
					}
				}
			}
		}
	}
}
