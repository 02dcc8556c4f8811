/*
 * Base class for behaviours owned by a state machine that can expose numbered variables by name,
 * type and numeric value. The defaults here expose none: they report the type as float and return
 * false with 0 for any index.
 */
using System;
using UnityEngine;

public abstract class StateBehavior : MonoBehaviour
{
    protected StateMachine ownerSM;

    // Simple Name, used for UI.
    public string displayName = string.Empty;

    // State Getters/Setters /////////////////////////////////////

    public StateMachine OwnerStateMachine
    {
        get { return ownerSM; }
        set { ownerSM = value; }
    }

    /// <summary>
    /// Derived types return how many indices, starting at 0, the getters below accept.
    /// </summary>
    public virtual int ExposedVariablesCount
    {
        get { return 0; }
    }

    public virtual string GetVariableName(int index)
    {
        return "NONE";
    }

    public virtual int GetVariableIndex(string variableName)
    {
        return -1;
    }

    public virtual Type GetVariableType(int index)
    {
        return typeof(float);
    }

    public virtual bool GetNumericVariableValue(int index, out float numericValue)
    {
        numericValue = 0;
        return false;
    }

    public virtual bool GetNumericVariableValue(int index, out int numericValue)
    {
        numericValue = 0;
        return false;
    }
}
