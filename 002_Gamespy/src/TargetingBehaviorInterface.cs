using UnityEngine;
using System;
[AddComponentMenu( "" )]
public abstract class TargetingBehaviorInterface : StateBehavior {
	public delegate void OnTargetChanged( GameObject newTarget );
	/// <summary>
	/// Raised with the new target's object, or null when the target is lost.
	/// </summary>
	public event OnTargetChanged TargetChangedEvent;
	// Only entities on these layers are considered as targets.
	public LayerMask targetLayers;
	public bool excludeDeadTargets = true;
	public bool includeYAxisForDistance;
	protected Entity entityOwner;
	protected Entity currentTarget;
	protected Vector3 vectorToTarget;
	protected float distanceToTarget = float.MaxValue;
	protected enum TargetingBaseStateVariables {
		HasTarget,
		DistanceToTarget,
		VariableCount
	};
	// Properties
	/// <summary>
	/// Distance between the surfaces of the owner and the target, float.MaxValue without a target.
	/// </summary>
	public float DistanceToTarget {
		get { return distanceToTarget; }
	}
	public Vector3 VectorToTarget {
		get { return vectorToTarget; }
	}
	public override int ExposedVariablesCount {
		get { return (int)TargetingBaseStateVariables.VariableCount; }
	}
	// Methods
	/// <summary>
	/// The owner is looked up here, before Start, because subclasses check it in their own Start.
	/// </summary>
	protected virtual void Awake() {
		entityOwner = GetComponent<Entity>();
	}
	public GameObject GetTargetObject() {
		return currentTarget != null ? currentTarget.gameObject : null;
	}
	public Vector3 GetTargetPosition() {
		return currentTarget != null ? currentTarget.Center : transform.position;
	}
	/// <summary>
	/// A destroyed target reads as null here, as Unity compares destroyed objects.
	/// </summary>
	public bool HasValidTarget() {
		return currentTarget != null;
	}
	/// <summary>
	/// Listeners hear only a change of target; the distance is refreshed either way.
	/// </summary>
	public virtual void SetTarget( Entity target ) {
		bool changed = currentTarget != target;
		currentTarget = target;
		UpdateTargetDistance();
		if( changed && TargetChangedEvent != null ) {
			TargetChangedEvent( GetTargetObject() );
		}
	}
	protected virtual void UpdateTargetDistance() {
		if( currentTarget != null ) {
			Vector3 origin = entityOwner != null ? entityOwner.Center : transform.position;
			vectorToTarget = currentTarget.Center - origin;
			if( !includeYAxisForDistance ) {
				vectorToTarget.y = 0;
			}
			distanceToTarget = vectorToTarget.magnitude - ( entityOwner != null ? entityOwner.Radius : 0 ) - currentTarget.Radius;
		}
		else {
			vectorToTarget = Vector3.zero;
			distanceToTarget = float.MaxValue;
		}
	}
	public override string GetVariableName( int index ) {
		if( index >= 0 && index < (int)TargetingBaseStateVariables.VariableCount ) {
			return ( (TargetingBaseStateVariables)index ).ToString();
		}
		return base.GetVariableName( index );
	}
	public override int GetVariableIndex( string variableName ) {
		for( int i = 0; i < (int)TargetingBaseStateVariables.VariableCount; ++i ) {
			if( ( (TargetingBaseStateVariables)i ).ToString() == variableName ) {
				return i;
			}
		}
		return base.GetVariableIndex( variableName );
	}
	public override Type GetVariableType( int index ) {
		switch( (TargetingBaseStateVariables)index ) {
			case TargetingBaseStateVariables.HasTarget:	return typeof( System.Int32 );
			case TargetingBaseStateVariables.DistanceToTarget:	return typeof( System.Single );
			default: return base.GetVariableType( index );
		}
	}
	public override bool GetNumericVariableValue( int index, out float numericValue ) {
		numericValue = 0.0f;
		switch( (TargetingBaseStateVariables)index ) {
			case TargetingBaseStateVariables.DistanceToTarget:	numericValue = distanceToTarget; return true;
			default:	return base.GetNumericVariableValue( index, out numericValue );
		}
	}
	public override bool GetNumericVariableValue( int index, out int numericValue ) {
		numericValue = 0;
		switch( (TargetingBaseStateVariables)index ) {
			case TargetingBaseStateVariables.HasTarget:	numericValue = HasValidTarget() ? 1 : 0; return true;
			default:	return base.GetNumericVariableValue( index, out numericValue );
		}
	}
}
