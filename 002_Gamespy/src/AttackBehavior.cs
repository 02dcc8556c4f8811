/*
 * Keeps an owning Entity turned toward its current target and starts or stops the linked attack
 * behaviour as this component is enabled or disabled. The target comes from the inspector or from
 * a targeting interface whose change event is subscribed in Start. OnTargetChanged records the
 * target's transform and its Entity for Update to use. The one exposed state variable, Attacking,
 * reports as an int whether this component is enabled.
 */
using System;
using UnityEngine;

/// <summary>
/// Attack behavior
/// </summary>
[AddComponentMenu("Scripts/Combat/AttackBehavior")]
public class AttackBehavior :  StateBehavior
{
	#region enums
	/// <summary>
	/// Indices of the variables exposed to the state system; VariableCount must stay last because
	/// it is the count returned by ExposedVariablesCount and it bounds the name lookups.
	/// </summary>
	protected enum AttackStateVariables
	{
		Attacking = 0,
		VariableCount
	}
	#endregion
	
	#region members
	public AttackBehaviorInterface attackBehavior = null;
	
	public TargetingBehaviorInterface targetingInterface = null;
	public Transform target = null;
	public bool includeYAxisForFacing = false;
	public bool faceTargetOnAttack=true;
	
	protected Entity entity = null;
	protected Entity entityTarget = null;
	#endregion
	
	#region properties
	public override int ExposedVariablesCount
	{
		get
		{
			return (int)AttackStateVariables.VariableCount;
		}
	}
	#endregion
	
	#region methods
	void Start()
	{
		entity = GetComponent<Entity>();
		
		// The inspector target is resolved first, so a targeting interface, handled next, replaces
		// it with its own current target.
		if(target != null) OnTargetChanged(target.gameObject);
		
		if(targetingInterface != null)
		{
			targetingInterface.TargetChangedEvent += OnTargetChanged;
			OnTargetChanged(targetingInterface.GetTargetObject());
		}
	}
	
	void Update()
	{ 
		if(entityTarget != null && entity != null)
		{
			// Vector from the entity's center to the target's center; with includeYAxisForFacing
			// off, y is zeroed so the entity turns only around the vertical axis.
			Vector3 facing = entityTarget.Center - entity.Center;
			if(!includeYAxisForFacing)
				facing.y = 0f;
			
			if(faceTargetOnAttack)
			{
				entity.Facing = facing.normalized;
			}
		}
	}
	
	void OnEnable()
	{
		if(attackBehavior != null)
		{
			attackBehavior.StartAttacking();
		}
	}
	
	void OnDisable()
	{
		if(attackBehavior!= null)
		{
			attackBehavior.StopAttacking();
		}
	}
	
	public override string GetVariableName(int index)
	{
		if(index >= 0 && index < (int)AttackStateVariables.VariableCount)
		{
			return ((AttackStateVariables)index).ToString();
		}
	
		return base.GetVariableName(index);
	}

	public override int GetVariableIndex(string variableName)
	{
		for(int i = 0; i < (int)AttackStateVariables.VariableCount; i++)
		{
			if(((AttackStateVariables)i).ToString() == variableName)
			{
				return i;
			}
		}
		return base.GetVariableIndex(variableName);
	}
	
	public override System.Type GetVariableType(int index)
	{
		AttackStateVariables v = (AttackStateVariables)index;
		switch(v)
		{
			case AttackStateVariables.Attacking:
					return (typeof(int));
			default:
					return (base.GetVariableType(index));
		}	
	}
	
	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		
		AttackStateVariables v = (AttackStateVariables)index;
		switch(v)
		{
			case AttackStateVariables.Attacking:
					// Reports 1 while the component is enabled and 0 otherwise; there is no
					// separate attacking flag.
					numericValue = (enabled ? 1 : 0);
					return true;
			default:
					return (base.GetNumericVariableValue(index, out numericValue));
		}
	}
	
	private void OnTargetChanged(GameObject newTarget)
	{
		if(newTarget == null)
		{
			target = null;
		}
		else
		{
			target = newTarget.transform;
			entityTarget = newTarget.GetComponent<Entity>();
		}
	}
	
	#endregion
}
