/*
 * Picks a target for its owning entity by scanning every entity in the manager. It keeps those on
 * a target layer, not on its own GameObject, alive when dead targets are excluded, and inside the
 * horizontal and vertical angle windows, then chooses the lowest weighted distance score. Update
 * drives a timer: while no target is held, or when acquireContinuously is set, a scan runs once
 * every acquireAttemptDelay seconds; otherwise only the distance to the current target is
 * refreshed. Setting manuallySetTarget stops scanning, so a target assigned from outside is kept
 * and only its distance is updated.
 */
using UnityEngine;
using System;

/// <summary>
/// Targeting behavior that selects a target based on angular difference in horizontal and vertical axis.
/// </summary>
[AddComponentMenu("Scripts/Targeting/AngleThresholdTargetingBehavior")]
public class AngleThresholdTargetingBehavior : TargetingBehaviorInterface
{
    /// <summary>
    /// Bounds in degrees, compared against Vector3.Angle results, which fall between 0 and 180.
    /// This horizontal pair also decides whether any angle check runs: both windows are skipped
    /// unless this minimum is above -180 and the maximum below 180.
    /// </summary>
    [HideInInspector]
    public float angleThresholdHorizontalMin;
    [HideInInspector]
    public float angleThresholdHorizontalMax;
    /// <summary>
    /// Bounds on the elevation angle between the offset to a candidate and that offset flattened to
    /// the ground plane, so 0 is level and 90 is straight above or below.
    /// </summary>
    [HideInInspector]
    public float angleThresholdVerticalMin;
    [HideInInspector]    
    public float angleThresholdVerticalMax;

    public bool manuallySetTarget;
    public bool sendTargetPackets;
    public bool acquireContinuously;

    protected float acquireAttemptTimer;
    public float acquireAttemptDelay = 0.1f;

    private void Start()
    {
        // Without an owner the component disables itself, because AcquireTarget reads the owner's
        // radius, center and facing with no null check.
        if (entityOwner == null)
        {
            this.enabled = false;
        }
        SetTarget(null);
        // The clamp keeps scans at least 0.1 seconds apart.
        acquireAttemptDelay = Mathf.Max(0.1f, acquireAttemptDelay);
        // Starting the timer at the delay makes the first Update scan at once instead of waiting a
        // full delay.
        acquireAttemptTimer = acquireAttemptDelay;
    }

    private void OnDisable()
    {
        // Zeroing the timer means that after re-enabling, the first scan waits a full delay.
        acquireAttemptTimer = 0.0f;
        this.SetTarget(null);
    }
    
    private void Update ()
    {
        if (!manuallySetTarget)
        {
            if (currentTarget == null || acquireContinuously)
            {
                acquireAttemptTimer += Time.deltaTime;
                if (acquireAttemptTimer >= acquireAttemptDelay)
                {
                    AcquireTarget();
                    acquireAttemptTimer = 0.0f;
                }
            }
            else
            {
                this.UpdateTargetDistance();
            }
        }
        else
        {
            this.UpdateTargetDistance();
        }

    }

    /// <summary>
    /// Acquires the target based on closest distance and angle constraints.
    /// </summary>
    protected virtual void AcquireTarget()
    {
        Entity targetEntity = null;
        float targetDistance = float.MaxValue;
        Vector3 entityTargetDistance = Vector3.zero;
        Vector3 angleConstrainedVector = Vector3.zero;
        bool useAngularConstraint = (angleThresholdHorizontalMin > -180.0f) && (angleThresholdHorizontalMax < 180.0f);

        float ownerRadiusSqr = entityOwner.Radius * entityOwner.Radius;
        ComponentManager<Entity> compMan = SingletonClass<EntityManager>.Instance.Entities;
        Entity tempEntity = null;
        for (int i = 0; i < compMan.ComponentCount; i++)
        {
            tempEntity = compMan[i];

            // Ignore allies (since we don't have a concept of teams).
            if ((((int)targetLayers) & (1 << tempEntity.gameObject.layer)) > 0  // Make sure it's a valid target layer.
                && tempEntity.gameObject != this.gameObject)   // Make sure it's not ourselves.
            {
                if (!excludeDeadTargets || tempEntity.Health > 0)
                {
                    entityTargetDistance = tempEntity.transform.position - entityOwner.Center;

                    if (useAngularConstraint)
                    {
                        angleConstrainedVector = entityTargetDistance;
                        // Giving the offset the facing's y before measuring against the facing
                        // yields the horizontal turn needed, so a candidate straight behind on
                        // level ground measures 180.
                        angleConstrainedVector.y = entityOwner.Facing.y;
                        Single angle = Vector3.Angle(angleConstrainedVector, entityOwner.Facing);
                        if (angleThresholdHorizontalMin > angle || angleThresholdHorizontalMax < angle)
                        {
                            continue;
                        }

                        angleConstrainedVector = entityTargetDistance;
                        angleConstrainedVector.y = 0.0f;
                        angle = Vector3.Angle(angleConstrainedVector, entityTargetDistance);
                        if (angleThresholdVerticalMin > angle || angleThresholdVerticalMax < angle)
                        {
                            continue;
                        }
                    }

                    if (!includeYAxisForDistance)
                    {
                        entityTargetDistance.y = 0.0f;
                    }

                    // Since both objects are spheres, we can get away with directly removing the radius from the distance.
                    float dist = entityTargetDistance.sqrMagnitude - ownerRadiusSqr - (tempEntity.Radius * tempEntity.Radius);

                    // Targeting Weight is a fun trick to force or suppress target acquisitions.
                    dist /= tempEntity.targetingWeight;

                    // Lowest score wins. With an offset of (3,0,4), owner radius 1 and candidate
                    // radius 2, the score is 25 - 1 - 4 = 20, and a targetingWeight of 2 halves it
                    // to 10, so a larger weight makes a candidate more likely to win.
                    if (dist < targetDistance)
                    {
                        targetDistance = dist;
                        targetEntity = tempEntity;
                    }
                }
            }
        }

        // Send a packet indicating that the targeted enemy has changed.
        if (sendTargetPackets)
        {
            // A packet goes out only when the pick differs from the current target and the new
            // pick is an Actor; a change to a null target sends nothing.
            if (currentTarget != targetEntity)
            {
                Actor targetActor = targetEntity as Actor;
                if (targetActor)
                {
                    SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendEnemyTargetPacket(entityOwner.multiplayerId, targetActor.multiplayerHashId);
                }
            }
        }

        // The result is stored even when nothing qualified, in which case the target becomes null.
        this.SetTarget(targetEntity);
    }
}
