/*
 * Runs an attack cycle for an Entity: when a target comes within range it starts the linked attack
 * behaviour, keeps it going for attackDuration, then waits coolDownDuration before another attack
 * may begin. Update drives the cycle with two timers that count up from zero. A nonzero
 * attackTimer means an attack is in progress and a nonzero coolDownTimer means cooling down, and
 * StartAttacking and StopAttacking are where the cycle switches between them. Targets arrive
 * through OnTargetChanged, from the inspector target or from a targeting interface's change event.
 * Setting manual suspends the automatic cycle.
 */
using System;
using UnityEngine;

/// <summary>
/// Attack controller 
/// </summary>
[AddComponentMenu("Scripts/Combat/AttackController")]
public class AttackController : StateBehavior
{
	#region enums
	protected enum AttackStateVariables
	{
		Attacking = 0,
		AttackTime,
		CoolDownTime,
		VariableCount
	}
	#endregion
	
	#region members
	public float distance = 0.0f;
	public float attackDuration = 0.0f;
	public float coolDownDuration = 0.0f;
	
	public AttackBehaviorInterface attackBehavior = null;
	
	public TargetingBehaviorInterface targetingInterface = null;
	public Transform target = null;
	public bool includeYAxisForFacing = false;
	public bool faceTargetOnAttack=true;
	
	/// <summary>
	/// When true, Update returns at once, so timers and attacks must be driven some other way.
	/// </summary>
	[HideInInspector]
	public bool manual = false;
	
	protected float attackTimer = 0f;
	protected float coolDownTimer = 0f;
	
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
		
		if(target != null) OnTargetChanged(target.gameObject);
		
		if(targetingInterface != null)
		{
			targetingInterface.TargetChangedEvent += OnTargetChanged;
			OnTargetChanged(targetingInterface.GetTargetObject());
		}
	}
	
	void Update()
	{
		if(manual)
			return;
		
		if(entityTarget == null)
		{
			// no target - so shouldn't be attacking
			if(attackTimer > 0)
			{
				StopAttacking();
			}
		}
		else
		{
			if(attackTimer > 0f)
			{
				// timer active - update facing, timer and check for bailout
				UpdateFacing();
				
				attackTimer += Time.deltaTime;
				// if attacking == false - the attack has been interrupted - End
				if(attackTimer > attackDuration || !attackBehavior.Attacking)
				{
					StopAttacking();
				}
			}
			else if(coolDownTimer > 0f)
			{
				// cool down timer update!
				coolDownTimer += Time.deltaTime;
				if(coolDownTimer > coolDownDuration)
				{
					// done cooling down - ready to fire!
					coolDownTimer = 0f;
				}
			}
			else
			{
				// Distance comes from the first available source: the targeting interface, the gap
				// between the two entities' surfaces (center distance minus both radii), or,
				// without an own Entity, from this transform to the target's surface. Example:
				// centers 5 apart with radii 1 and 0.5 give 3.5, so an attack starts only if
				// distance is above 3.5.
				float dist = float.MaxValue;
				// we have a target and no timers - check if we should do a new attack
				if(targetingInterface != null)
				{
					dist = targetingInterface.DistanceToTarget;
				}
				else if(entity != null)
				{
					dist = ((entityTarget.Center - entity.Center).magnitude - entity.Radius - entityTarget.Radius);
				}
				else	// no entity to use
				{
					dist = (entityTarget.Center - transform.position).magnitude - entityTarget.Radius;
				}
				
				if(distance > dist)
				{
					// begin attack
					StartAttacking();
					UpdateFacing();
				}
			}
		}
	}
	
	void OnEnable()
	{
		// make sure attack behavior is on
		if(attackBehavior != null)
		{
			// Only enables the attack behaviour; attacks themselves are started from Update.
			attackBehavior.enabled = true;
		}
	}
	
	void OnDisable()
	{
		// make sure attack behavior is off if controller is disabled
		if(attackBehavior!= null)
		{
			attackBehavior.enabled = false;
		}
		
		// reset timers
		attackTimer = 0f;
		coolDownTimer = 0f;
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
		switch((AttackStateVariables)index)
		{
			case AttackStateVariables.Attacking:
					return typeof(int);
			case AttackStateVariables.AttackTime:
			case AttackStateVariables.CoolDownTime:
					return typeof(float);
			default:
					return base.GetVariableType(index);
		}	
	}
	
	public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0f;
		
		switch((AttackStateVariables)index)
		{
			case AttackStateVariables.AttackTime:
					numericValue = attackTimer;
					return true;
			case AttackStateVariables.CoolDownTime:
					numericValue = coolDownTimer;
					return true;
			default:
					return (base.GetNumericVariableValue(index, out numericValue));
		}
	}
	
	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		
		switch((AttackStateVariables)index)
		{
			case AttackStateVariables.Attacking:
					// Attacking is derived from the attack timer, not from the attack behaviour's
					// own state.
					numericValue = (attackTimer != 0f ? 1 : 0);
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
			entityTarget = null;
		}
		else
		{
			target = newTarget.transform;
			entityTarget = newTarget.GetComponent<Entity>();
		}
	}
	
	private void StartAttacking()
	{
		attackBehavior.StartAttacking();
		// Seeding with this frame's deltaTime instead of zero makes the timer nonzero, which is
		// what Update treats as an attack in progress.
		attackTimer = Time.deltaTime;
	}
	
	private void StopAttacking()
	{
		attackBehavior.StopAttacking();
		// The same nonzero seeding marks the cool-down as running; clearing attackTimer sends the
		// next Update into the cool-down branch.
		coolDownTimer = Time.deltaTime;
		attackTimer = 0f;
	}
	
	private void UpdateFacing()
	{
		if(faceTargetOnAttack && entity != null)
		{
			// Needs entityTarget to be set; Update calls this only in its branch where a target
			// exists.
			Vector3 facing = (entityTarget.Center - entity.Center).normalized;
			if(!includeYAxisForFacing)
				facing.y = 0f;
			
			entity.Facing = facing;
		}
	}
	
	/// <summary>
	/// Returns null once the target transform is cleared or destroyed, even though entityTarget is
	/// kept for a destroyed target.
	/// </summary>
	public Entity GetEntityTarget()
	{
		if(target)
			return entityTarget;
		
		return null;
		
	}
	#endregion
}
