/*
 * Runs one active state at a time for a game object and applies it to a shared set of components,
 * game objects and body-part animations. Awake prepares every StateMachineDetails and claims the
 * writable StateBehavior components. OnEnable queues the initial state in nextState, and
 * LateUpdate activates it. Each Update advances the active state's delayed toggles, adjusts
 * body-part playback from the Entity's speed and heading, and tests the state's transitions in
 * order, switching to the destination of the first one that holds. Every switch goes through
 * SetStateActive, which checks body-part priority, fires the old state's complete listeners,
 * enters the new state, plays its animations and fires the begin and change listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/StateMachine/StateMachine")]
public class StateMachine : StateBehavior
{
    /// <summary>
    /// Result of SetStateActive; only Success means the active state changed.
    /// </summary>
    public enum ReturnState
    {
        StateNotFound = -1,
        Success = 0,
        HigherPriorityActive = 1,
    }

    public delegate void StateChanged();
    public delegate void StateCompleteDelegate();
    public delegate void StateBeginDelegate();

    public string initialStateName;
    /// <summary>
    /// All states of this machine; the int overloads below take indices into this array.
    /// </summary>
    public StateMachineDetails[] state;

    /// <summary>
    /// Matched by index with availableComponentsReadOnly and with each state's
    /// activeStatusComponents and delayComponents; entries marked read-only are not toggled by
    /// SetStateOfAvailableObjects or by Enter.
    /// </summary>
    public Behaviour[] availableComponents;
    public StateBehavior[] availableStateComponents;
    public bool[] availableComponentsReadOnly;

    public GameObject[] availableGameObjects;

    private StateMachineDetails activeState;
    /// <summary>
    /// Pending switch. OnEnable and transitions set it, and only a successful SetStateActive clears
    /// it, so LateUpdate retries it every frame while it is refused.
    /// </summary>
    private StateMachineDetails nextState;

    /// <summary>
    /// Multicast delegate fired after every successful switch.
    /// </summary>
    private StateChanged stateChangeListeners;

    /// <summary>
    /// Optional; without it, speed scaling and reverse playback from movement are skipped.
    /// </summary>
    private Entity entity;
    /// <summary>
    /// Distinct Animation components of all body parts, gathered in Awake so OnDisable can reset
    /// their culling.
    /// </summary>
    private Animation[] animComponents;

    public StateMachineDetails ActiveState { get { return activeState; } }

    void Awake()
    {
        entity = GetComponent<Entity>();

        if (initialStateName != null && GetStateIndex(initialStateName) == -1)
        {
        }

        List<Animation> anims = new List<Animation>();
        for (int i = 0; i < state.Length; i++)
        {
            // Passes GameSettings.Instance.LoadingToGameplay as the flag that allows looping
            // animations to be culled based on renderers.
            state[i].Init(this, GameSettings.Instance.LoadingToGameplay); //Initialize the member states

            //Add all the animations from bodyparts to animComponents
            if (state[i].bodyPart != null)
            {
                for (int j = 0; j < state[i].bodyPart.Length; j++)
                {
                    Animation a = state[i].bodyPart[j].animation;
                    // The Contains check keeps an animation shared by several states from being
                    // listed twice.
                    if (a != null && !anims.Contains(a)) anims.Add(a);

                    if (Debug.isDebugBuild)
                    {
                        for (int g = 0; g < availableGameObjects.Length; g++)
                        {
                            if (availableGameObjects[g] == state[i].bodyPart[j].bodyPart.gameObject) break;
                        }

                        for (int g = 0; g < availableComponents.Length; g++)
                        {
                            if (availableComponents[g] == state[i].bodyPart[j].animation) break;
                        }
                    }
                }
            }
        }
        animComponents = anims.ToArray();
        
        // Each StateBehavior among the writable components is claimed by this machine, replacing
        // any other owner.
        for (int i = 0; i < availableComponents.Length; i++)
        {
            if (!availableComponentsReadOnly[i])
            {
                StateBehavior sb = availableComponents[i] as StateBehavior;
                if (sb != null)
                {
                    if (sb.OwnerStateMachine != null && sb.OwnerStateMachine != this)
                    {
                        string requestState;
                        if (sb.displayName != null && sb.displayName.Length > 0)
                        {
                            requestState = sb.displayName;
                        }
                        else
                        {
                            requestState = sb.name;
                        }
                    }
                    sb.OwnerStateMachine = this;
                }
            }
        }
    }

    void Update()
    {
        if (activeState != null)
        {
            // Applies the delayed enabled and active changes whose delay elapsed during this
            // frame.
            activeState.UpdateActivation(availableComponents, availableComponentsReadOnly, availableGameObjects);

            // Checked again because the rest of Update needs an active state after the call above.
            if (activeState == null)
            {
                return;
            }

            if (entity != null) //Only the state with an entity system changes things like playback speed
            {
                for (int i = 0; i < activeState.bodyPart.Length; i++)
                {
                    //Scale the speed if we want it
                    if (activeState.bodyPart[i].scaleSpeedWithEntity)
                    {
                        activeState.bodyPart[i].SetPlaybackSpeed(entity.SpeedActualNormalized);
                    }

                    //See if we wanna play this animation in reverse
                    if (activeState.bodyPart[i].reverseDirectionWithEntity)
                    {
                        // Angle between movement direction and facing. Above 90 degrees the entity
                        // moves against the way it faces, so 135 degrees, for example, plays the
                        // clip in reverse.
                        float angle = Vector3.Angle(entity.Direction, entity.Facing);

                        activeState.bodyPart[i].PlaybackReversed = angle > 90f;
                    }
                }
            }

            //See if there's a condition met and change to the next state if we get a met condition
            for (int i = 0; i < activeState.logicTransitions.Length; i++)
            {
                // Transitions are tested in array order and only the first true one is used. The
                // loop stops even when that transition gives no destination, and the state then
                // stays unchanged.
                if ((activeState.logicTransitions[i]).Value())
                {
                    nextState = (activeState.logicTransitions[i]).GetDestinationState();
                    if (nextState != null)
                    {
                        // When the switch is refused, nextState stays set and LateUpdate tries
                        // again.
                        SetStateActive(nextState);
                    }

                    break;
                }
            }
        }
    }

    void LateUpdate()
    {
        // Activates a state queued by OnEnable or refused earlier; it keeps trying each frame
        // until SetStateActive accepts it and clears nextState.
        if (nextState != null)
        {
            SetStateActive(nextState);
        }
    }

    /// <summary>
    /// Removed, calls included, unless the DEBUG_OUTPUT symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_OUTPUT")]
    public void LogToStateConsole(string text, bool warning)
    {
    }

    void OnEnable()
    {
        // Queues the initial state only when nothing is active, which is always true after
        // OnDisable; the switch itself happens in LateUpdate.
        if (initialStateName != null && activeState == null)
        {
            int index = GetStateIndex(initialStateName);
            if (index != -1)
            {
                nextState = state[index];
            }
        }
    }

    void OnDisable()
    {
        // Restores renderer-based culling on every collected animation before the state is
        // dropped.
        for (int i = 0; i < animComponents.Length; i++)
        {
            if (animComponents[i] != null)
            {
                animComponents[i].cullingType = AnimationCullingType.BasedOnRenderers;
            }
        }

        SetStateOfAvailableObjects(false);

        // Clearing the active state makes the next OnEnable queue the initial state again and
        // makes the next switch count as an initial entry.
        activeState = null;
    }

    /// <summary>
    /// Skips read-only and null components; game objects are switched through the legacy active
    /// property.
    /// </summary>
    void SetStateOfAvailableObjects(bool toggle)
    {
        for (int i = 0; i < availableComponents.Length; i++)
        {
            if (!availableComponentsReadOnly[i] && availableComponents[i] != null)
                availableComponents[i].enabled = toggle;
        }

        for (int i = 0; i < availableGameObjects.Length; i++)
        {
            if (availableGameObjects[i] != null)
                availableGameObjects[i].active = toggle;
        }
    }

    /// <summary>
    /// Linear search by name. The first match wins, and the result is -1 when no state has that
    /// name.
    /// </summary>
    public int GetStateIndex(string stateName)
    {
        for (int i = 0; i < state.Length; i++)
        {
            if (state[i].stateName == stateName)
            {
                return i;
            }
        }


        return -1;
    }
    public int GetStateIndexWithWarning(string stateName, string caller, bool warning)
    {
        int stateIndex = -1;
        // An empty name returns -1 without searching.
        if (stateName.Length == 0)
        {
            return stateIndex;
        }
        stateIndex = GetStateIndex(stateName);
        if (stateIndex == -1)
        {
        }

        return stateIndex;
    }

    public ReturnState SetStateActive(string stateName)
    {
        return SetStateActive(GetStateIndex(stateName));
    }
    public ReturnState SetStateActive(int stateIndex)
    {
        // Out-of-range indices, including the -1 from a failed name lookup, report StateNotFound.
        if (stateIndex < 0 || stateIndex >= state.Length)
        {
            return ReturnState.StateNotFound;
        }

        return SetStateActive(state[stateIndex]);
    }
    public ReturnState SetStateActive(StateMachineDetails stateToActivate)
    {
        // With requiresAllBodyParts, each body part needs at least the priority the active state
        // holds on that transform. For example, an active priority of 2 on an arm against 1 in the
        // new state refuses the whole switch.
        if (stateToActivate.requiresAllBodyParts)
        {
            for (int i = 0; i < stateToActivate.bodyPart.Length; i++)
            {
                int currentPriority = GetActivePriority(stateToActivate, stateToActivate.bodyPart[i].bodyPart);
                if (stateToActivate.bodyPart[i].priority < currentPriority)
                {
                    return ReturnState.HigherPriorityActive;
                }
            }
        }

        // if the state has a complete listener, call it before changing active state.
        if (activeState != null && activeState.stateCompleteListeners != null)
        {
            activeState.stateCompleteListeners();
        }

        // Recorded before the assignment. It is true only when nothing was active, and it makes
        // Enter first set delayed items to the opposite value.
        bool initialState = activeState == null;
        activeState = stateToActivate;
        // Clearing here stops LateUpdate from activating the same state again.
        nextState = null;

        activeState.Enter(availableComponents, availableComponentsReadOnly, availableGameObjects, initialState);

        if (activeState != null)
        {
            for (int i = 0; i < activeState.bodyPart.Length; i++)
            {
                StateMachineBodyPartDetails part = activeState.bodyPart[i];
                int priorityInUse = GetActivePriority(activeState, part.bodyPart);

                //Only play the animation if the state's priority isn't being overridden by a higher priority state's requests
                if (part.priority >= priorityInUse)
                {
                    if (!(part.PlayAnimation(activeState.loop)))
                    {
                    }
                }
            }

            if (activeState.stateBeginListeners != null)
            {
                activeState.stateBeginListeners();
            }
        }

        if (stateChangeListeners != null)
        {
            stateChangeListeners();
        }

        return ReturnState.Success;
    }
    /// <summary>
    /// Highest priority the active state holds for the given transform. The result is -1 when
    /// nothing is active, when stateDetails is the active state itself, or when the active state
    /// does not use that transform.
    /// </summary>
    int GetActivePriority(StateMachineDetails stateDetails, Transform bodyPart)
    {
        int priorityInUse = -1;

        if ((activeState != null) && (stateDetails != activeState))
        {
            // go through the priorities to find the max for this body part
            for (int i = 0; i < activeState.bodyPart.Length; i++)
            {
                if ((bodyPart == activeState.bodyPart[i].bodyPart) &&
                    (priorityInUse < activeState.bodyPart[i].priority))
                {
                    priorityInUse = activeState.bodyPart[i].priority;
                }
            }
        }

        return priorityInUse;
    }

    public bool SetStateSpeed(string stateName, float speed)
    {
        return SetStateSpeed(GetStateIndex(stateName), speed);
    }
    /// <summary>
    /// Stores the speed on the state and passes it to each body part, which multiplies it by its
    /// own playbackSpeed and ignores it while a timed override is set.
    /// </summary>
    public bool SetStateSpeed(int stateIndex, float speed)
    {
        if (stateIndex < 0 || stateIndex >= state.Length)
        {
            return false;
        }

        state[stateIndex].speed = speed;
        for (int i = 0; i < state[stateIndex].bodyPart.Length; i++)
        {
            state[stateIndex].bodyPart[i].SetPlaybackSpeed(speed);
        }

        return true;
    }
    public void SetActiveStateSpeed(float speed)
    {
        if (activeState == null)
        {
            return;
        }

        activeState.speed = speed;
        for (int i = 0; i < activeState.bodyPart.Length; i++)
        {
            activeState.bodyPart[i].SetPlaybackSpeed(speed);
        }
    }
    public bool SetStateDuration(string stateName, float duration)
    {
        return SetStateDuration(GetStateIndex(stateName), duration);
    }
    /// <summary>
    /// Turns a target duration into a speed by dividing the state's duration by the requested one;
    /// a 2 s state asked to last 4 s gets speed 0.5.
    /// </summary>
    public bool SetStateDuration(int stateIndex, float duration)
    {
        if (stateIndex < 0 || stateIndex >= state.Length)
        {
            return false;
        }

        return SetStateSpeed(stateIndex, state[stateIndex].duration / duration);
    }
    /// <summary>
    /// Changes the wrap mode of clips that have already started; it returns false only when no
    /// state is active.
    /// </summary>
    public bool SetActiveStateLoop(bool loop)
    {
        if (activeState != null)
        {
            for (int i = 0; i < activeState.bodyPart.Length; i++)
            {
                activeState.bodyPart[i].SetLoopingMode(loop);
            }

            return true;
        }

        return false;
    }
    /// <summary>
    /// bodyPartIndex indexes the active state's bodyPart array, in the form
    /// FindBodyPartIndexInActiveState returns.
    /// </summary>
    public bool SetActiveStateBodyPartLoop(int bodyPartIndex, bool loop)
    {
        if (activeState != null)
        {
            activeState.bodyPart[bodyPartIndex].SetLoopingMode(loop);

            return true;
        }

        return false;
    }

    public bool IsStateActive(string stateName)
    {
        return IsStateActive(GetStateIndex(stateName));
    }
    /// <summary>
    /// Compares references, so it is true only when that exact entry of state is the active one.
    /// </summary>
    public bool IsStateActive(int stateIndex)
    {
        if (stateIndex >= 0 && stateIndex < state.Length && activeState == state[stateIndex])
        {
            return true;
        }

        return false;
    }

    public void AddStateChangedListener(StateChanged del)
    {
        stateChangeListeners += del;
    }
    public void RemoveStateChangedListener(StateChanged del)
    {
        stateChangeListeners -= del;
    }
    public bool AddStateCompleteListener(string stateName, StateCompleteDelegate del)
    {
        return AddStateCompleteListener(GetStateIndex(stateName), del);
    }
    /// <summary>
    /// Listeners are stored on the state itself and run when a later switch leaves it.
    /// </summary>
    public bool AddStateCompleteListener(int stateIndex, StateCompleteDelegate del)
    {
        if (stateIndex >= 0 && stateIndex < state.Length)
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
        if (stateIndex >= 0 && stateIndex < state.Length)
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
    /// <summary>
    /// Begin listeners run after the state is entered and its animations have been started.
    /// </summary>
    public bool AddStateBeginListener(int stateIndex, StateBeginDelegate del)
    {
        if (stateIndex >= 0 && stateIndex < state.Length)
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
        if (stateIndex >= 0 && stateIndex < state.Length)
        {
            state[stateIndex].stateBeginListeners -= del;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies to every state whose body part has a transform with that name and uses sourceName,
    /// so one call can change several states. overrideSpeed is stored as a playback time in
    /// seconds, not as a multiplier. A clip that was playing restarts at once with the override.
    /// </summary>
    public void OverrideAnimationForBodyPart(string bodyPartName, string sourceName, string overrideName, float overrideSpeed)
    {
        StateMachineBodyPartDetails bodyPart = null;
        
        StateMachineDetails currentState = null;
        for (int i = 0; i < state.Length; i++)
        {
            currentState = state[i];
            for (int j = 0; j < currentState.bodyPart.Length; j++)
            {
                bodyPart = currentState.bodyPart[j];
                if (bodyPart.bodyPart.name == bodyPartName && bodyPart.animationName == sourceName)
                {
                    bool wasPlaying = bodyPart.IsAnimationPlaying();

                    bodyPart.overrideAnimationName = overrideName;
                    bodyPart.overridePlaybackTime = overrideSpeed;

                    if (wasPlaying)
                    {
                        bodyPart.PlayAnimation(currentState.loop);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes every override and sets the time field back to 1; clips that were playing restart
    /// with their own animation and speed.
    /// </summary>
    public void ClearAnimationOverrides()
    {
        foreach (StateMachineDetails currentState in state)
        {
            foreach (StateMachineBodyPartDetails bodyPart in currentState.bodyPart)
            {
                bool wasPlaying = bodyPart.IsAnimationPlaying();

                bodyPart.overrideAnimationName = null;
                bodyPart.overridePlaybackTime = 1f;

                if (wasPlaying)
                {
                    bodyPart.PlayAnimation(currentState.loop);
                }
            }
        }
    }

    /// <summary>
    /// Restarts every body-part clip of the active state with the state's loop setting, without any
    /// priority check.
    /// </summary>
    public void PlayAnimations()
    {
        if (activeState != null)
        {
            foreach (StateMachineBodyPartDetails bodyPart in activeState.bodyPart)
            {
                bodyPart.PlayAnimation(activeState.loop);
            }
        }
    }

    /// <summary>
    /// Returns the first matching entry, or -1 when there is no active state or no entry uses that
    /// transform.
    /// </summary>
    public int FindBodyPartIndexInActiveState(Transform bodyPart)
    {
        int index = -1;

        if (activeState != null)
        {
            for (int i = 0; i < activeState.bodyPart.Length; i++)
            {
                if (activeState.bodyPart[i].bodyPart == bodyPart)
                {
                    index = i;
                    break;
                }
            }
        }

        return index;
    }
}
