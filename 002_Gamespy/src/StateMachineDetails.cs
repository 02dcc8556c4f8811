/*
 * Describes one state: its body-part animations, its transitions, and, for each available
 * component and game object, the enabled or active value to apply on entry, optionally after a
 * delay in seconds. Init prepares body parts and transitions once. Enter resets the state's clock
 * and applies the immediate values, and UpdateActivation, run every frame while the state is
 * active, applies each delayed value on the frame its delay is crossed. The four per-item arrays
 * share their indices with the machine's available arrays.
 */
using UnityEngine;

[System.Serializable]
public class StateMachineDetails
{
    public string stateName;
    public StateMachineBodyPartDetails[] bodyPart;

    public bool loop;
    public bool requiresAllBodyParts;	//This is pretty legacy, but some different bodypart states are guaranteed to be in sync per-bodypart state
    public bool[] activeStatusComponents;
    public bool[] activeStatusGameObjects;
    public float[] delayComponents;
    public float[] delayGameObjects;

    public StateLogicTransition[] logicTransitions;

    /// <summary>
    /// Longest duration among the body parts, taken in Init.
    /// </summary>
    [System.NonSerialized]
    public float duration;
    [System.NonSerialized]
    public StateMachine.StateBeginDelegate stateBeginListeners;
    [System.NonSerialized]
    public StateMachine.StateCompleteDelegate stateCompleteListeners;
    /// <summary>
    /// Seconds since Enter, advanced by UpdateActivation.
    /// </summary>
    [System.NonSerialized]
    public float time = 0f;
    [System.NonSerialized]
    public float speed = 1f;

    public void Init(StateMachine stateMachine, bool allowAnimCulling)
    {
        for (int i = 0; i < bodyPart.Length; i++)
        {
            bodyPart[i].Init(allowAnimCulling);
            // Takes the largest value seen so far, so a part with a longer clip raises the state's
            // duration.
            duration = Mathf.Max(duration, bodyPart[i].duration);
        }
        for (int i = 0; i < logicTransitions.Length; i++)
        {
            logicTransitions[i].Init(stateMachine);
        }
    }
    public void Enter(Behaviour[] availableComponents, bool[] readOnlyComponent, GameObject[] availableObjects, bool initialState)
    {
        // Resetting the clock here restarts every delay for this entry.
        time = 0;
        for (int i = 0; i < availableComponents.Length; i++)
        {
            if (!readOnlyComponent[i])
            {
                // A delay of 0 means the value is applied on entry; other delays wait for
                // UpdateActivation.
                if (delayComponents[i] == 0)
                {
                    availableComponents[i].enabled = activeStatusComponents[i];
                }
                //We only want to set it's active if this is the initial state and there's a delay
                else if (initialState)
                {
                    availableComponents[i].enabled = !(activeStatusComponents[i]);
                }
            }
        }

        for (int i = 0; i < availableObjects.Length; i++)
        {
            // Game objects have no read-only flag, so each one follows the same delay rule.
            if (delayGameObjects[i] == 0)
            {
                availableObjects[i].active = activeStatusGameObjects[i];
            }
            else if (initialState)
            {
                availableObjects[i].active = !(activeStatusGameObjects[i]);
            }
        }
    }
    public void UpdateActivation(Behaviour[] availableComponents, bool[] readOnlyComponent, GameObject[] availableObjects)
    {
        // Keeping the previous time lets each delay fire on exactly one frame.
        float oldTime = time;
        time += Time.deltaTime;

        for (int i = 0; i < delayComponents.Length; i++)
        {
            if (!readOnlyComponent[i])
            {
                // Fires once, on the frame the clock passes the delay; for example, a delay of 0.5
                // fires when time moves from 0.48 to 0.51.
                if (delayComponents[i] != 0 && oldTime < delayComponents[i] && time >= delayComponents[i])
                {
                    availableComponents[i].enabled = activeStatusComponents[i];
                }
            }
        }

        for (int i = 0; i < delayGameObjects.Length; i++)
        {
            if (delayGameObjects[i] != 0 && oldTime < delayGameObjects[i] && time >= delayGameObjects[i])
            {
                availableObjects[i].active = activeStatusGameObjects[i];
            }
        }
    }
}
