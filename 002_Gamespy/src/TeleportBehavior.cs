/*
 * Hides an entity when this behaviour is enabled and makes it reappear near the player after a
 * random delay. OnEnable parks the object at a distant point with its navigation agent off, and
 * Update counts the delay down and calls Teleport. FindTeleportLocation picks a point at least
 * minDistance from the player on each horizontal axis and snaps it to the navigation mesh when an
 * agent exists. Teleporting and SpawnDelay are exposed as state variables so a state machine can
 * read progress. Awake's Init runs before OnEnable, which reads the cached entity.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/Spawning/TeleportBehavior")]
public class TeleportBehavior : StateBehavior
{
    /// <summary>
    /// Indices of the exposed variables; VariableCount is a sentinel giving their number, 2.
    /// </summary>
    protected enum TeleportStateVariables
    {
        Teleporting,
        SpawnDelay,
        VariableCount
    }

    /// <summary>
    /// Each of x and z is offset from the player by between minDistance and maxDistance plus the
    /// player's radius.
    /// </summary>
    public float minDistance;
    public float maxDistance;
    /// <summary>
    /// Range in seconds for the first wait after enabling and for each retry after a failed search.
    /// </summary>
    public float minSpawnDelay;
    public float maxSpawnDelay = 3;

    bool isFlying;
    NavMeshPath path;

    Entity entity;
    NavMeshAgent agent;

    /// <summary>
    /// Seconds left before the next attempt; 0 after a successful teleport, which the Teleporting
    /// variable reports as 0.
    /// </summary>
    float delay;
    
    public override int ExposedVariablesCount  
    {                                                      
        get { return (int)TeleportStateVariables.VariableCount; }
    }
    
    void Awake()
    {
        Init();
    }

    void Update()
    {
        if (delay > 0)
        {
            delay -= Time.deltaTime;    
        }

        // After a success delay stays 0, so later Updates call Teleport again for as long as the
        // component is enabled; a failure waits a fresh random delay.
        if (delay <= 0f)
        {
            delay = Teleport() ? 0f : UnityEngine.Random.Range(minSpawnDelay, maxSpawnDelay);
        }
    }

    void OnEnable()
    {
        // A dead entity never teleports; the behaviour turns itself off instead.
        if (entity.Health <= 0f)
        {
            enabled = false;
            return;
        }

        // The agent is stopped and disabled while the entity is parked; Teleport re-enables it at
        // the new spot.
        if (agent != null)
        {
            entity.StopMovement();
            agent.enabled = false;
        }

        // Parks the entity at a fixed distant point until Teleport moves it.
        gameObject.transform.position = new Vector3(9999f, 9999f, 9999f);

        delay = UnityEngine.Random.Range(minSpawnDelay, maxSpawnDelay);
    }                                                      
    
    public override string GetVariableName(int index)
    {
        // Names come from the enum, so "Teleporting" is 0 and "SpawnDelay" is 1; other indices
        // fall back to the base "NONE".
        if (index >= 0 && index < (int)TeleportStateVariables.VariableCount)
        {
            return ((TeleportStateVariables)index).ToString();
        }
        return base.GetVariableName(index);    
    }                                                      
    
    public override int GetVariableIndex(string variableName)
    {
        // Reverse lookup by enum name; unknown names fall back to the base's -1.
        for (int index = 0; index < (int)TeleportStateVariables.VariableCount; ++index)
        {
            if (((TeleportStateVariables)index).ToString() == variableName)
            {
                return index;
            } 
        }
        return base.GetVariableIndex(variableName);
    }                                                      
    
    public override Type GetVariableType(int index)
    {
        // Teleporting is reported as an int flag and SpawnDelay as float seconds; any other index
        // gets the base float.
        switch ((TeleportStateVariables)index)
        {
            case TeleportStateVariables.Teleporting: return typeof(int);
            case TeleportStateVariables.SpawnDelay: return typeof(float);
  
            default: return base.GetVariableType(index);
        }
    }                                                      
    
    public override bool GetNumericVariableValue(int index, out float numericValue)
    {
        numericValue = 0;
        TeleportStateVariables behaviorIndex = (TeleportStateVariables)index;
        switch (behaviorIndex)
        {
            case TeleportStateVariables.SpawnDelay:
            {
                numericValue = delay;
                return true;
            }
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }                                                      
    
    public override bool GetNumericVariableValue(int index, out int numericValue)
    {
        numericValue = 0;
        TeleportStateVariables behaviorIndex = (TeleportStateVariables)index;
        switch (behaviorIndex)
        {
            case TeleportStateVariables.Teleporting: 
            {
                // 1 whenever delay is nonzero, that is while waiting; 0 after a successful
                // teleport.
                numericValue = delay != 0f ? 1 : 0;
                return true;
            }
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }                                                      
    
    void Init()
    {
        agent = GetComponent<NavMeshAgent>();

        if (agent != null)
        {
            // Flying is checked only when there is an agent, since it only picks the mesh mask.
            isFlying = GetComponent<FlyingBehavior>() != null;
        }
        // Allocated once and reused by every CalculatePath call.
        path = new NavMeshPath();

        entity = GetComponent<Entity>();
    }

    bool Teleport()
    {
        Vector3 teleportLocation = Vector3.zero;
        Vector3 teleportDirection = Vector3.zero;

        // On failure the entity stays parked and the agent stays disabled; on success it faces the
        // player and the agent is re-enabled in place.
        if (!FindTeleportLocation(ref teleportLocation, ref teleportDirection))
        {
            return false;
        }

        gameObject.transform.position = teleportLocation;
        if (entity != null)
        {
            entity.FacingActual = teleportDirection;
        }

        if (agent != null)
        {
            agent.enabled = true;
        }

        return true;
    }

    protected bool FindTeleportLocation(
            ref Vector3 teleportLocation,
            ref Vector3 teleportDirection)
    {
        if (SingletonClass<EntityManager>.Instance.Player != null)
        {
            Vector3 playerPos = SingletonClass<EntityManager>.Instance.Player.transform.position;

            for (int trial = 0; trial < 99; ++trial)
            {
                bool validPoint = true;

                // offset includes the player's radius. Example: min 5, max 10, radius 1 give
                // offset 6; r -2 puts x at the player's x minus 7, and r 3 at plus 8, so each axis
                // lands 5 to 11 units away on either side.
                float offset = maxDistance - minDistance + SingletonClass<EntityManager>.Instance.Player.Radius;
                float r = UnityEngine.Random.Range(-offset, offset);
                if (r <= 0f)
                {
                    teleportLocation.x = playerPos.x - minDistance + r;
                }
                else
                {
                    teleportLocation.x = playerPos.x + minDistance + r;
                }
                teleportLocation.y = playerPos.y;
                r = UnityEngine.Random.Range(-offset, offset);
                if (r <= 0f)
                {
                    teleportLocation.z = playerPos.z - minDistance + r;
                }
                else
                {
                    teleportLocation.z = playerPos.z + minDistance + r;
                }

                if (agent != null)
                {
                    int navMask = 0;
                    // Height first comes from the sampled terrain layer; walkers fall back to the
                    // general sampled height. If neither sample succeeds, the player's height is
                    // kept.
                    if (isFlying)
                    {
                        navMask = SingletonClass<EnvironmentManager>.Instance.GetFlyable();

                        float height = 0f;
                        if (SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(teleportLocation, EnvironmentManager.TerrainType.NavMeshFlyZone, ref height))
                        {
                            teleportLocation.y = height;
                        }
                    }
                    else
                    {
                        navMask = SingletonClass<EnvironmentManager>.Instance.GetWalkable(true);

                        float height = 0f;
                        if (SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(teleportLocation, EnvironmentManager.TerrainType.NavMeshDefault, ref height))
                        {
                            teleportLocation.y = height;
                        }
                        else if (SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(teleportLocation, ref height))
                        {
                            teleportLocation.y = height;
                        }
                    }

                    NavMeshHit navHit;
                    // Snaps within 10 units using the flyable or walkable mask, and walkers also
                    // need a complete path to the player. Without an agent the raw point is
                    // accepted on the first trial.
                    if (NavMesh.SamplePosition(teleportLocation, out navHit, 10f, navMask))
                    {
                        teleportLocation = navHit.position;

                        if (!isFlying && (!NavMesh.CalculatePath(teleportLocation, playerPos, navMask, path) || path.status != NavMeshPathStatus.PathComplete))
                        {
                            validPoint = false;
                        }
                    }
                    else
                    {
                        validPoint = false;
                    }
                }

                if (validPoint)
                {
                    // Facing is horizontal and points toward the player.
                    teleportDirection.x = playerPos.x - teleportLocation.x;
                    teleportDirection.y = 0f;
                    teleportDirection.z = playerPos.z - teleportLocation.z;
                    teleportDirection.Normalize();
                    return true;
                }
            }
        }
        // Reached when there is no player or after 99 rejected trials.
        return false;
    }
}
