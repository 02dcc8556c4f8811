/*
 * Arms a SimpleColliderBehavior while attacking and damages any Entity other than its own that the
 * collider reports. It records success so that success can be read as an exposed variable. Start
 * subscribes to the collider's CollisionEvent. When configured, Update turns the owner to face the
 * target on the horizontal plane. AttackSucceeded is cleared at each attack start and stays set
 * until the next start or a disable.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Combat/MeleeAttackBehavior")]
public class MeleeAttackBehavior : AttackBehaviorInterface
{
	public SimpleColliderBehavior meleeCollider;
	public bool attackOnEnable = false;
	
	public TargetingBehaviorInterface targetingInterface;
	public bool faceTarget;
	
	public override TargetingBehaviorInterface TargetingInterface {
		get { return targetingInterface; }
		set { targetingInterface = value; }
	}
	
	private bool attacking = false;
	private bool attackSucceeded;
	
	public override bool Attacking { get { return attacking; } }
	
	Entity ownerEntity;
	
	/// <summary>
	/// Index 2 follows the base class's variables; every index outside this enum's range is passed
	/// on to the base implementation.
	/// </summary>
	protected enum MeleeAttackStateVariables
	{
		AttackSucceeded = 2,
		VariableCount = 3,
	}
	
	public override int ExposedVariablesCount {
		get { return (int)MeleeAttackStateVariables.VariableCount; }
	}
	
	// Use this for initialization
	void Start ()
	{
		if(meleeCollider != null) {
	        meleeCollider.CollisionEvent += new SimpleColliderBehavior.OnCollision(OnSimpleCollision);
	        meleeCollider.Active = enabled;
		}

		ownerEntity = GetComponent<Entity>();
		// Keeps faceTarget only when both references exist, so Update can use them without null
		// checks.
		faceTarget = faceTarget && targetingInterface != null && ownerEntity != null;
	}
	
	void Update()
	{
		if(faceTarget && targetingInterface.HasValidTarget()) {
			Vector3 toTarget = targetingInterface.GetTargetPosition() - transform.position;
			// Zeroing y keeps the facing horizontal.
			toTarget.y = 0.0f;
			ownerEntity.Facing = toTarget;
		}
	}
	
	void OnEnable()
	{
		if(attackOnEnable) {
			
			StartAttacking();
		}
	}
	
	void OnDisable()
	{
		attacking = false;
		attackSucceeded = false;
        meleeCollider.Active = false;
	}
	
	public override void StartAttacking ()
	{
		// Only the move into attacking clears success and re-enables every collider object of
		// meleeCollider, including any switched off by earlier hits.
		if(!attacking) {
			attacking = true;
			attackSucceeded = false;
            meleeCollider.Active = true;
            for (int i = 0; i < meleeCollider.GetColliderObjectsCount(); i++) {
                meleeCollider.SetColliderObjectActive(i, true);
            }
		}
	}
	
	public override void StopAttacking ()
	{
		attacking = false;
        meleeCollider.Active = false;
	}
	
	public void OnSimpleCollision(SimpleCollision.CollisionInfo info) {
		
		Entity entity = info.gameObject.GetComponent<Entity>();
		
		if(entity != null && entity != ownerEntity) {
            // Before damage, switches off one collision object of the pair, chosen by whether
            // meleeCollider was the detecting side.
            if (info.collisionDectector == meleeCollider) {
                info.collisionObjectRecipient.active = false;
            }
            else {
                info.collisionObject.active = false;
            }

            damageInfo.location = info.location;

			entity.HandleDamage(damageInfo, owner);
			
			attackSucceeded = true;
		}
	}
	
	public override string GetVariableName(int index) {
		
		if(index >= (int)MeleeAttackStateVariables.AttackSucceeded && index < (int)MeleeAttackStateVariables.VariableCount) {
			return ((MeleeAttackStateVariables)index).ToString();
		}
		
		return base.GetVariableName(index);
	}
	
	public override int  GetVariableIndex(string variableName) {
	
		for(int index = (int)MeleeAttackStateVariables.AttackSucceeded; index < (int)MeleeAttackStateVariables.VariableCount; ++index) {
			if(((MeleeAttackStateVariables)index).ToString() == variableName) {
				return index;
			}
		}
		
		return base.GetVariableIndex(variableName);
	}
	
	public override System.Type GetVariableType(int index)
	{
		switch((MeleeAttackStateVariables)index)
		{
		case MeleeAttackStateVariables.AttackSucceeded:
			return typeof(int);
		}
		
		return base.GetVariableType(index);
	}
	
    /// <summary>
    /// AttackSucceeded is exposed only as an int; the float overload leaves it to the base class.
    /// </summary>
    public override bool GetNumericVariableValue(int index, out float numericValue) {
        numericValue = 0.0f;
		
		return base.GetNumericVariableValue(index, out numericValue);
    }
	
	public override bool GetNumericVariableValue (int index, out int numericValue)
	{
		numericValue = 0;
		
		switch((MeleeAttackStateVariables)index)
		{
		case MeleeAttackStateVariables.AttackSucceeded:
			// Reports 1 after a hit in the current attack, otherwise 0.
			numericValue = attackSucceeded ? 1 : 0;
			return true;
		default:
			break;
		}
		
		return base.GetNumericVariableValue (index, out numericValue);
	}
}
