/*
 * Counts elapsed time up to a set duration, and exposes the remaining time and a completion flag
 * as indexed variables of a state behavior. Update advances the timer, clamps it at time and can
 * disable the component. Enabling the component resets the timer to zero. A state change in the
 * owner state machine also resets it, if the component is enabled and resetOnStateChange is set.
 * Lookups by index or name answer the two timer variables and pass any other index on to the base
 * class.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Utility/TimerBehavior")]
public class TimerBehavior : StateBehavior
{
	public float time;
	protected float timer;
	public bool disableOnCompletion = true;
	public bool resetOnStateChange = true;
	
	protected enum TimerVariables
	{
		TimeRemaining = 0,
		TimerComplete,
		VariableCount
	}

	public override int ExposedVariablesCount {
		get {
			return (int)TimerVariables.VariableCount;
		}
	}

	protected virtual void Awake()
	{
		// With no owner at Awake, state changes never reset the timer.
		if(ownerSM != null)
			ownerSM.AddStateChangedListener(OnStateChanged);
    }
    
    protected virtual void Update()
    {
        timer+=Time.deltaTime;
        
        // With time 2, the timer stops at exactly 2, so TimeRemaining reads 0 and TimerComplete
        // reads 1.
        if(timer > time)
        {
        	timer = time;
            
            if(disableOnCompletion)
            	enabled = false;
        }
    }
    
    void OnEnable()
    {
    	timer = 0.0f;
    }
    
    void OnStateChanged()
    {
    	if(enabled && resetOnStateChange)
    		timer = 0.0f;
    }

	public override string GetVariableName(int index)
	{
		if(index >= 0 && index < (int)TimerVariables.VariableCount)
		{
			return ((TimerVariables)index).ToString();
		}
		
		return base.GetVariableName(index);
	}
	
	public override int GetVariableIndex(string variableName)
	{
		for(int i=0;i<(int)TimerVariables.VariableCount;i++)
		{
			if(((TimerVariables)i).ToString() == variableName)
				return i;
		}
		return base.GetVariableIndex(variableName);
	}
	
	public override System.Type GetVariableType(int index)
	{
		switch((TimerVariables)index)
		{
			case TimerVariables.TimerComplete:
				// TimerComplete is reported as int so callers use the int overload below.
				return typeof(int);
			case TimerVariables.TimeRemaining:
				return typeof (float);
		}
		
		return base.GetVariableType(index);
	}
	
	public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0;
		switch((TimerVariables)index)
		{
			case TimerVariables.TimeRemaining:
				numericValue = time - timer;
				return true;
		}
		
		return base.GetNumericVariableValue(index, out numericValue);
	}
	
	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		switch((TimerVariables)index)
		{
			case TimerVariables.TimerComplete:
				// Uses >= because Update's clamp leaves timer equal to time, not above it.
				numericValue = (timer >= time) ? 1 : 0;
				return true;
		}
		
		return base.GetNumericVariableValue(index, out numericValue);
	}
}
