/*
 * Lowers a drop object from a set height above a ground point down to that point, then releases a
 * payload entity there and ties its own lifetime to the payload's. SpawnEntity records the ground
 * point and sets the height offset. Each Update advances the descent along a speed curve and
 * places the transform at the ground point plus the offset. On the frame the offset reaches zero,
 * it activates or instantiates the payload and subscribes to its removal, so removing the payload
 * also removes this drop. The remaining height and an arrival flag are exposed through the
 * numbered-variable accessors.
 */
using System;

using UnityEngine;

[AddComponentMenu("Scripts/Environment/AirDrop")]
public class AirDrop : Entity
{
	protected enum AirDropStateVariables
    {
        /// <summary>
        /// Numbering starts at 6, so these two variables take indices 6 and 7 and VariableCount is
        /// 8; indices outside 6–7 are passed to the base class.
        /// </summary>
        DistanceToDropZone = 6,
        ReachedDropZone,
		VariableCount
    }
	
	public AnimationCurve speedScale;
	public ParticleSystem groundEffect;

	public float startingAltitude = 10F;
	public Entity entityToSpawn;
	[HideInInspector]
	public bool instantiateEntityToSpawn = false;
	
	protected Vector3 startingPosition;
	protected Entity spawnedEntity;
	
    public override int ExposedVariablesCount
    {
        get { return (int)AirDropStateVariables.VariableCount; }
    }

	/// <summary>
	/// Exact comparison works because Update clamps yOffset to 0 once it crosses zero.
	/// </summary>
	public bool ReachedDropZone { get { return yOffset == 0F; } }
	
	private void Update()
	{
		if (isPaused == true)
		{
			return;
		}

		if (yOffset > 0F)
		{
			// Progress is the fraction of altitude already covered. Example: startingAltitude 10
			// and yOffset 4 give (10 - 4) / 10 = 0.6, so speed is the curve value at 0.6 times
			// speedMax.
			speed = speedScale.Evaluate((startingAltitude - yOffset) / startingAltitude) * speedMax;
			yOffset -= speed * Time.deltaTime;
			// The release happens on the frame yOffset reaches or drops below zero.
			if (yOffset <= 0F)
			{				
				if (entityToSpawn != null)
				{
					if (!instantiateEntityToSpawn)
					{
						// Without instantiation the referenced entity itself is released: it is
						// detached from its parent so it stops following this object, then
						// activated in place.
						spawnedEntity = entityToSpawn;
						spawnedEntity.transform.parent = null;
						spawnedEntity.gameObject.active = true;
					}
					else
					{
						var entityObject = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(entityToSpawn.gameObject) as GameObject;
						spawnedEntity = entityObject.GetComponent<Entity>(); 
					}
					if (spawnedEntity != null)
					{
                        // The payload faces this drop's direction flattened onto the horizontal
                        // plane, and appears at the ground point, not at the current height.
                        var d = this.direction;
                        d.y = 0F;
                        spawnedEntity.SpawnEntity(startingPosition, d);
						
						// Removing the payload later triggers OnSpawnedEntityRemoved, which
						// removes this drop too.
						spawnedEntity.RemovedEvent += OnSpawnedEntityRemoved;
					}
					else
					{
						// If the instantiated object has no Entity, nothing was released, so the
						// drop removes itself at once.
						RemoveEntity();
					}
				}
				// Clamping makes ReachedDropZone true and keeps this release branch from running
				// again.
				yOffset = 0F;
			}
		}
		
		UpdatePosition();
		
		lastEventType = -1;
	}

	private void LateUpdate()
	{
		// speedActual becomes 0 when the transform did not move since the last LateUpdate,
		// otherwise the commanded speed; frames with zero deltaTime leave it unchanged.
		if (this.transform.position == position0)
		{
			if (Time.deltaTime > 0)
			{
				speedActual = 0F;
			}
		}
		else
		{
			if (Time.deltaTime > 0)
			{
				speedActual = speed;
			}
		}

		position0 = this.transform.position;
	}
	
	private void OnEnable()
	{
		//if we go from not visible to visible with a property animation, update positions to avoid snapping.
		if (spawned == true)
		{
			UpdatePosition();
		}
	}
	
	public override Entity SpawnEntity(Vector3 location)
	{
		return SpawnEntity(location, Vector3.down);
	}
	
	public override Entity SpawnEntity(Vector3 location, Vector3 direction)
	{
		Entity spawnedEntity = base.SpawnEntity(location, direction);
		
		// The transform is placed on the ground point here; the next Update raises it by yOffset
		// through UpdatePosition.
		yOffset = startingAltitude;
		startingPosition = location;
		this.transform.position = startingPosition;
		
		if (groundEffect != null)
		{
			groundEffect.transform.position = startingPosition;
		}
		
		return spawnedEntity;
	}
	
	public override void RemoveEntity()
	{
		if (spawnedEntity != null)
		{
			// Unsubscribing before clearing the reference stops a later removal of the payload
			// from calling back into this drop.
			spawnedEntity.RemovedEvent -= OnSpawnedEntityRemoved;
		}
		spawnedEntity = null;
		
		base.RemoveEntity();
	}
	
	public override void DestroyEntity()
	{
		if (spawnedEntity != null)
		{
			spawnedEntity.RemovedEvent -= OnSpawnedEntityRemoved;
		}
		spawnedEntity = null;
		
		base.DestroyEntity();
	}
	
	protected void UpdatePosition()
	{
		Vector3 position = startingPosition;
		position.y += yOffset;
		
		this.transform.position = position;
		
		if (groundEffect != null)
		{
			groundEffect.transform.position = startingPosition;
		}
	}
	
	protected void OnSpawnedEntityRemoved(GameObject entityOwner)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// callback arriving after destruction does nothing.
		if (this != null)
		{
			RemoveEntity();
		}
	}
	
    public override string GetVariableName(int index)
    {
        if (index >= (int)AirDropStateVariables.DistanceToDropZone && index < (int)AirDropStateVariables.VariableCount)
        {
            return ((AirDropStateVariables)index).ToString();
        }
        return base.GetVariableName(index);
    }

    public override int GetVariableIndex(string variableName)
    {
        // Compares the name against this enum's member names before asking the base class.
        for (int index = 0; index < (int)AirDropStateVariables.VariableCount; ++index)
        {
            if (((AirDropStateVariables)index).ToString() == variableName)
            {
                return index;
            }
        }
        return base.GetVariableIndex(variableName);
    }
    
    public override Type GetVariableType(int index)
    {
        switch ((AirDropStateVariables)index)
        {
            case AirDropStateVariables.DistanceToDropZone:
                return typeof(float);
            case AirDropStateVariables.ReachedDropZone:
                // Reported as int because the flag is read as 0 or 1 through the int overload
                // below.
                return typeof(int);          
        }
        return base.GetVariableType(index);
    }
    
    public override bool GetNumericVariableValue(int index, out float numericValue)
    {
        numericValue = 0;
        var variable = (AirDropStateVariables)index;
        switch (variable)
        {
            case AirDropStateVariables.DistanceToDropZone:
                numericValue = yOffset;
                return true;
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }
    
    public override bool GetNumericVariableValue(int index, out int numericValue)
    {
        numericValue = 0;
        var variable = (AirDropStateVariables)index;
        switch (variable)
        {
            case AirDropStateVariables.ReachedDropZone:
                numericValue = ReachedDropZone ? 1 : 0;
                return true;
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }
}
