using UnityEngine;
using System;

[AddComponentMenu("Scripts/Movement/FollowTargetMovementController")]
public class FollowTargetMovementController : StateBehavior {

    public TargetingBehaviorInterface targetingInterface;      //reference to the TargetingBehaviorInterface of this owner entity
    public Transform target;                            //current target this entity is following.  THIS IS MANUALLYL SET IF targetingInterface IS NOT NULL

    [HideInInspector] public Vector3 targetPosition;    //target position
    [HideInInspector] public bool manuallySetTarget = false;    //if true, dont worry about targeting behavior

    public float distanceMin;   //distance that the entity tries to maintain from the target, -1 disable this
    public float distanceMax;   //max distance that the entity is ok with being apart from the target.  If exceeded, entity tries to get closer
    protected float distanceThreshold;   //if equal to 0, then distanceMin is the same as distanceMax
    public bool updateFacing = true;   //if true, the entity faces in the direction it is running
    public bool includeYAxisForFacing = false;  //if true, will include Y axis update for facing update.  This is useful for flying entities maybe?
    public string moveStateName = "Run";    //move state name

    public float agentAvoidanceDisableRange = 0f;   // entities within this range of the NavMeshAgent will disable agent avoidance
    public AnimationCurve rangeSpeedScale;          // speed scale as a function of current distance to target

    protected Entity entityOwner;              //script owner entity
    protected float currentDistance;           //current distance the owner entity is from the target
    protected NavMeshAgent agent;              // owner's nav mesh agent
    protected Entity targetEntity;             // null if there is no target; else, target.GetComponent<Entity> or null if component not found.
    protected Actor targetActor;               // null if targetEntity is null or is not an Actor; else (Actor)targetEntity
    protected float agentUpdateTimer = 0f;     // time until the next agent update.  Used when the owner is following an actor off mesh link supported nav agent that is not on the walkable nav mesh
    protected ObstacleAvoidanceType agentAvoidanceType;  // agent.obstacleAvoidanceType is temporarily set to NoObstacleAvoidance if agent is within agentAvoidanceDisableRange of the target

    protected float agentUpdateDelay = 0.5f;         // fixed amount of time between agentUpdateTimer resets

    protected int smIndexMove = -1;             // index of move state parameter in owner's State Controller

    public override int ExposedVariablesCount {
        get { return (int)FollowStateVariables.VariableCount; }
    }

    void Start() {
        entityOwner = GetComponent<Entity>();

        // Get required components
        if (ownerSM != null) {
            // Stays -1 if there is no state controller or no move state, which skips the move
            // speed update.
            smIndexMove = ownerSM.GetStateIndex(moveStateName);
        }

        if (targetingInterface != null) {
            targetingInterface.TargetChangedEvent += OnTargetChanged;
            // Runs the handler once so the target fields are set before the first Update.
            OnTargetChanged(targetingInterface.GetTargetObject());
        }

        agent = GetComponent<NavMeshAgent>();
        if (agent != null) {
            // Zero stopping distance; this script stops the owner itself once it is inside the
            // distance band.
            agent.stoppingDistance = 0;

            // remember the agent's default obstacle avoidance
            agentAvoidanceType = agent.obstacleAvoidanceType;
        }
        // Width of the allowed band, e.g. min 4 and max 10 give 6.
        distanceThreshold = distanceMax - distanceMin;
    }

    void Update() {
        Vector3 vectorToTarget = Vector3.zero;

        float ownerRadius = entityOwner.Radius;
        float targetRadius = targetEntity != null ? targetEntity.Radius: 0f;

        if (targetingInterface != null && manuallySetTarget == false) {
            if (targetingInterface.HasValidTarget()) {
                // update target position
                targetPosition = targetingInterface.GetTargetPosition();
                vectorToTarget = targetingInterface.VectorToTarget;
                currentDistance = targetingInterface.DistanceToTarget;
            }
            else {
                // set currentDistance to distanceMin so the owner doesn't try and get closer to a target they can't see
                currentDistance = distanceMin;
            }
        }
        else {
            // just in case they set the target manually
            if (target != null && manuallySetTarget == false) {
                targetPosition = target.position;
            }

            vectorToTarget = targetPosition - entityOwner.transform.position;
            vectorToTarget.y = 0;
            // Distance is measured flat, edge to edge: centres 12 apart with radii 1 and 2 give 9.
            currentDistance = vectorToTarget.magnitude - ownerRadius - targetRadius;
        }

        bool isOwnerMoving = entityOwner.PositionDelta.sqrMagnitude > 0;

        // Should we move away from our target or move toward it?
        if (manuallySetTarget == false && currentDistance < distanceMin) {
            Vector3 awayFromMinTarget = entityOwner.transform.position - targetPosition;
            awayFromMinTarget.y = 0;
            awayFromMinTarget.Normalize();
            // Retreat point sits halfway through the band plus both radii, e.g. min 4, threshold
            // 6, radii 1 and 2 give 10 from the target centre.
            awayFromMinTarget *= distanceMin + distanceThreshold / 2 + ownerRadius + targetRadius;
            Vector3 targetToMove = targetPosition + awayFromMinTarget;

            // set speed scale
            entityOwner.SpeedNormalized = 1f;

            // Try to move away from the target
            awayFromMinTarget = entityOwner.transform.position - targetPosition;
            awayFromMinTarget.y = 0;
            entityOwner.Direction = awayFromMinTarget;

            if (agent != null && agent.enabled) {
                UpdateNavAgentDestination(targetToMove, true);
            }

            if (updateFacing == true) {
                // the owner may face any vertical angle with respect to the target
                Vector3 normFacing = vectorToTarget.normalized;
                if (includeYAxisForFacing == false) {

                    // keep the current vertical facing so the owner always faces "straight"
                    normFacing.y = entityOwner.Facing.y;
                }
                entityOwner.Facing = normFacing;
            }
        }
        else if (currentDistance > distanceMax) {
            // Try to move toward the target

            if (agent != null && agent.enabled) {
                UpdateNavAgentDestination(targetPosition, false);
            }

            // Do we need to scale our speed depending on the distance to the target?
            if (rangeSpeedScale.length == 0 || manuallySetTarget == true) {
                entityOwner.SpeedNormalized = 1f;
            }
            else {
                // Curve is keyed on edge to edge distance, not centre distance.
                entityOwner.SpeedNormalized = rangeSpeedScale.Evaluate(currentDistance);
            }

            entityOwner.Direction = vectorToTarget;

            // If the owner is still able to move, then update facing
            if (updateFacing == true && isOwnerMoving == true && manuallySetTarget == false) {
                // The following code smooths steering by positioning the approach away from the target by the direction moved
                Vector3 normFacing = entityOwner.PositionDelta.normalized;

                // If the agent is active, use the steering target, which it may have calced.
                if (agent != null && agent.enabled) {
                    // Facing follows the agent's next path corner rather than the last frame's
                    // motion, so steering looks smoother round obstacles.
                    normFacing = (agent.steeringTarget - entityOwner.transform.position).normalized;
                }

                if (includeYAxisForFacing == false) {
                    normFacing.y = entityOwner.Facing.y;
                }
                entityOwner.Facing = normFacing;
            }
        }
        else {
            // Current distance is within the min and max distance, so stop moving
            Stop();
        }

        // Move animation speed is only pushed while the owner actually moved this frame.
        if (isOwnerMoving == true && smIndexMove != -1) {
            ownerSM.SetStateSpeed(smIndexMove, entityOwner.SpeedActualNormalized);
        }

        // Update agent avoidance 
        if (agent != null && agent.enabled) {
            // Inside agentAvoidanceDisableRange avoidance is switched off so the agent can close
            // in; outside it the value saved in Start is restored.
            var avoidanceType = (currentDistance < agentAvoidanceDisableRange) ? ObstacleAvoidanceType.NoObstacleAvoidance : agentAvoidanceType;
            if (agent.obstacleAvoidanceType != avoidanceType) {
                agent.obstacleAvoidanceType = avoidanceType;
            }
        }
    }

    void OnDisable() {
        // Clearing the timer makes the next enable send a destination on the first eligible frame.
        agentUpdateTimer = 0f;
        Stop();
    }

    private void Stop() {
        //make sure the owner does not have any movement
        if (entityOwner != null) {
            entityOwner.Speed = 0.0f;
        }

        ClearNavAgentPath();
    }

    private void OnTargetChanged(GameObject newTarget) {
        target = newTarget != null ? newTarget.transform : null;
        // Both cached components are cleared first so a null or manual target never leaves a stale
        // entity behind.
        targetEntity = null;
        targetActor = null;
        if (target == null) {
            Stop();
        }
        else if (manuallySetTarget == false) {
            targetEntity = newTarget.GetComponent<Entity>();
            if (targetEntity != null) {
                //check if this is an actor
                targetActor = targetEntity as Actor;
            }
        }

        // Reads targetingInterface unguarded, so this handler must only be called when it is set.
        currentDistance = targetingInterface.DistanceToTarget;
    }

    private void UpdateNavAgentDestination(Vector3 position, bool forcePositionValidation) {
        // A destination is never replaced while a path is still being computed.
        if (agent.pathPending == true) {
            return;
        }

        bool updateNavDestination = true;
        if (manuallySetTarget == true) {
            updateNavDestination = false;
        }
        else if (forcePositionValidation == false && targetActor != null) {
            // actors update positions if on walkable mesh (or mesh link supported nav agents are on an OffMeshLink).  
            // If the target actor is on a walkable surface then don't update the nav agent destination to the target
            int walkableLayer = targetActor.WalkableLayer & agent.walkableMask;
            updateNavDestination = (walkableLayer & agent.walkableMask) == 0;

            if (targetActor.HandlingOffMeshLink == true) {
                // A target crossing a manual link is followed to the link's far end instead of its
                // current position.
                position = targetActor.OffMeshLinkEndPosition;
            }
        }

        if (updateNavDestination == true) {
            agentUpdateTimer -= Time.deltaTime;
            if (agentUpdateTimer <= 0f && agent.isOnOffMeshLink == false) {
                NavMeshHit navHit;
                // Off-mesh positions are snapped to the nearest nav mesh point within 10 units; if
                // none is found the owner is sent to where it already stands, holding it still.
                if (NavMesh.SamplePosition(position, out navHit, 10f, agent.walkableMask)) {
                    agent.SetDestination(navHit.position);
                }
                else {
                    agent.SetDestination(entityOwner.transform.position);
                }
                // Sampled destinations are throttled to one per agentUpdateDelay, 0.5 s by
                // default.
                agentUpdateTimer = agentUpdateDelay;
            }
        }
        else if (agent.isOnOffMeshLink == false) {
            agent.SetDestination(position);
        }
    }

    private void ClearNavAgentPath() {
        // A path is never reset during off-mesh link traversal, so a link in progress completes.
        if (agent != null && agent.enabled == true && agent.hasPath == true && agent.isOnOffMeshLink == false) {
            agent.ResetPath();
            agent.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Order must match the indices the state controller uses; VariableCount must stay last.
    /// </summary>
    protected enum FollowStateVariables {
        WithinDistanceThreshold,
        CurrentDistance,
        VariableCount,
    }

    public override string GetVariableName(int index) {
        if (index >= 0 && index < (int)FollowStateVariables.VariableCount) {
            return ((FollowStateVariables)index).ToString();
        }

        return base.GetVariableName(index);
    }

    public override int GetVariableIndex(string variableName) {
        for (int varIndex = 0; varIndex < (int)FollowStateVariables.VariableCount; ++varIndex) {
            if (((FollowStateVariables)varIndex).ToString() == variableName) {
                return varIndex;
            }
        }

        return base.GetVariableIndex(variableName);
    }

    public override Type GetVariableType(int index) {
        FollowStateVariables stateVariable = (FollowStateVariables)index;
        switch (stateVariable) {
        case FollowStateVariables.WithinDistanceThreshold:
            return typeof(int);
        }
        return base.GetVariableType(index);
    }

    public override bool GetNumericVariableValue(int index, out float numericValue) {
        numericValue = 0.0f;
        FollowStateVariables stateVariable = (FollowStateVariables)index;
        switch (stateVariable) {
        case FollowStateVariables.CurrentDistance:
            if (manuallySetTarget == true || targetingInterface == null) {
                numericValue = currentDistance;
            }
            else {
                numericValue = targetingInterface.DistanceToTarget;
            }
            return true;
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }

    public override bool GetNumericVariableValue(int index, out int numericValue) {
        numericValue = 0;
        FollowStateVariables stateVariable = (FollowStateVariables)index;
        switch (stateVariable) {
        case FollowStateVariables.WithinDistanceThreshold:
            // Use the targeting interface's current distance when following it; 
            // else currentDistance, which is already up to date for a manually set target.
            float distance = manuallySetTarget == false && targetingInterface != null
                ? targetingInterface.DistanceToTarget 
                : currentDistance;
            // 1 only while the distance lies inside the band, bounds included.
            numericValue = distance >= distanceMin && distance <= distanceMax ? 1 : 0;
            return true;
        }

        return base.GetNumericVariableValue(index, out numericValue);
    }
}
