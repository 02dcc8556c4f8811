/*
 * Abstract base for attack components in the state system. It exposes two read-only state
 * variables, Attacking and CanAttack, by index, name and type, always as the ints 0 or 1. Any
 * other index or name is handed to the base StateBehavior. The owning Actor is looked up in Start,
 * and again whenever Owner is read while it is still null. The StartAttacking overloads forward
 * down to the parameterless abstract one, so a subclass only has to implement that and
 * StopAttacking.
 */
using UnityEngine;
using System;
[AddComponentMenu( "" )]
public abstract class AttackBehaviorInterface : StateBehavior {
	public DamagePayload damageInfo;
	public bool harmless;
	protected Actor owner;
	protected enum AttackBaseStateVariables {
		Attacking,
		CanAttack,
		VariableCount
	};
	// Properties
	public virtual Actor Owner {
		get	{
			if( owner == null ) {
				FindOwner();
			}
			return owner;
		}
		set {
			owner = value;
		}
	}
	public virtual bool Attacking {
		get { return false; }
	}
	public virtual bool OverHeated {
		get { return false; }
	}
	public virtual TargetingBehaviorInterface TargetingInterface {
		get { return null; }
		set { }
	}
    // This should be in inheritors of StateBehavior, but since they inherit from this class (which inherits from StateBehavior), this property "overrides" it
    public override int ExposedVariablesCount {
        get { return (int)AttackBaseStateVariables.VariableCount; }
    }
	// Methods
	void Start() {
		FindOwner();
	}
	public override string GetVariableName( int index ) {
		// Indices 0 and 1 map to the enum names, so an index of 1 gives "CanAttack".
		if( index >= 0 && index < (int)AttackBaseStateVariables.VariableCount ) {
			return ( (AttackBaseStateVariables)index ).ToString();
		}
		return base.GetVariableName( index );
	}
	public override int GetVariableIndex( string variableName ) {
		// This is a linear match on the enum names, so "Attacking" returns 0 and an unknown name
		// goes to base.
		for( int i = 0; i < (int)AttackBaseStateVariables.VariableCount; ++i ) {
			if( ( (AttackBaseStateVariables)i ).ToString() == variableName ) {
				return i;
			}
		}
		return base.GetVariableIndex( variableName );
	}
	public override Type GetVariableType( int index ) {
		switch( (AttackBaseStateVariables)index ) {
			case AttackBaseStateVariables.Attacking:
			case AttackBaseStateVariables.CanAttack:	return typeof( System.Int32 );
			default: return base.GetVariableType( index );
		}
	}
	/// <summary>
	/// None of this class's variables are floats, so this overload only defers to base.
	/// </summary>
	public override bool GetNumericVariableValue( int index, out float numericValue ) {
		numericValue = 0.0f;
		return base.GetNumericVariableValue( index, out numericValue );
	}
	public override bool GetNumericVariableValue( int index, out int numericValue ) {
		numericValue = 0;
		switch( (AttackBaseStateVariables)index ) {
			// Booleans are reported as 1 or 0, which matches the Int32 type that GetVariableType
			// declares for both.
			case AttackBaseStateVariables.Attacking:	numericValue = Attacking ? 1 : 0; return true;
			case AttackBaseStateVariables.CanAttack:	numericValue = CanAttack() ? 1 : 0; return true;
			default:	return base.GetNumericVariableValue( index, out numericValue );
		}
	}
	public abstract void StartAttacking();
	public abstract void StopAttacking();
	public virtual void StartAttacking( Vector3 direction ) {
		StartAttacking();
	}
	public virtual void StartAttacking( Transform origin, Vector3 direction ) {
		StartAttacking( direction );
	}
	public virtual bool CanAttack() {
		return true;
	}
	/// <summary>
	/// An Actor on the same GameObject is used first. An object that has a TurretController but no
	/// Actor gets the EntityManager singleton's Player as its owner.
	/// </summary>
	public virtual void FindOwner() {
		owner = GetComponent<Actor>();
		if( !owner && GetComponent<TurretController>() ) {
			owner = SingletonClass<EntityManager>.Instance.Player;
		}
	}
	public virtual void InactiveUpdate() { }
	public virtual DamagePayload GetDamagePayload() {
		return damageInfo;
	}
}
