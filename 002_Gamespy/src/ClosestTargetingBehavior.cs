/*
 * Chooses the entity nearest to a targeting origin using a timed scan. While no target is held, or
 * when acquireContinuously is set, Update scans every acquireAttemptDelay seconds; otherwise it
 * refreshes the distance to the current target. The origin defaults to this object's transform,
 * and the owner entity is read from the origin's GameObject, so scans and distance updates still
 * work when that GameObject has no Entity. With manuallySetTarget set, Update does nothing at all,
 * so both the target and its distance stay as set from outside.
 */
using UnityEngine;

/*
 * Targeting behavior that selects the closest target.
 */
[AddComponentMenu("Scripts/Targeting/ClosestTargetingBehavior")]
public class ClosestTargetingBehavior : TargetingBehaviorInterface
{
    public Transform targetingOrigin;
    public bool acquireContinuously;

    public bool manuallySetTarget;

    protected float acquireAttemptTimer;
    public float acquireAttemptDelay = 0.1f;

    private void Start()
    {
        if (targetingOrigin == null)
        {
            targetingOrigin = this.transform;
        }

        // This may leave entityOwner null; AcquireTarget and UpdateTargetDistance both handle that
        // case.
        entityOwner = targetingOrigin.gameObject.GetComponent<Entity>();

        this.SetTarget(null);
        acquireAttemptDelay = Mathf.Max(0.1f, acquireAttemptDelay);
        // Starting at the delay makes the first Update scan at once.
        acquireAttemptTimer = acquireAttemptDelay;
    }

    private void OnDisable()
    {
        // After re-enabling, the first scan waits a full delay.
        acquireAttemptTimer = 0.0f;
        this.SetTarget(null);
    }

    private void Update()
    {
        if (manuallySetTarget)
        {
            return;
        }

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

    /// <summary>
    /// Acquires the target based on closest distance.
    /// </summary>
    protected virtual void AcquireTarget()
    {
        Entity targetEntity = null;
        float targetDistanceSquared = float.MaxValue;
        
        // With no owner, the owner's radius term drops out of the score.
        float ownerRadiusSqr = ((entityOwner != null) ? entityOwner.Radius * entityOwner.Radius : 0);
        ComponentManager<Entity> compMan = SingletonClass<EntityManager>.Instance.Entities;

        Entity tempEntity = null;
        for (int i = 0; i < compMan.ComponentCount; i++)
        {
            tempEntity = compMan[i];
            if ((((int)targetLayers) & (1 << tempEntity.gameObject.layer)) > 0  // Make sure it's a valid target layer.
                && tempEntity.gameObject != this.gameObject)   // Make sure it's not ourselves.
            {
                if (!excludeDeadTargets || tempEntity.Health > 0)
                {
                    Vector3 distance = tempEntity.transform.position - targetingOrigin.position;
                    if (!includeYAxisForDistance)
                    {
                        distance.y = 0;
                    }
                    // Since both objects are spheres, we can get away with directly removing the radius from the distance.
                    float dist = distance.sqrMagnitude - ownerRadiusSqr - (tempEntity.Radius * tempEntity.Radius);
                    // Smallest squared score wins. Candidates at offsets (3,0,4) and (6,0,8) with
                    // zero radii score 25 and 100, so the first is kept.
                    if (dist < targetDistanceSquared)
                    {
                        targetDistanceSquared = dist;
                        targetEntity = tempEntity;
                    }
                }
            }
        }

        this.SetTarget(targetEntity);
    }

    /// <summary>
    /// Updates the distance to the target. We override this so that the targetingOrigin is used
    /// when there is no entityOwner.
    /// </summary>
    protected override void UpdateTargetDistance()
    {
        if (currentTarget != null)
        {
            float ownerRadius = 0;
            if (entityOwner != null)
            {
                // The origin falls back in this order: owner center, then targetingOrigin, then
                // this transform. Only the owner path subtracts an owner radius.
                vectorToTarget = currentTarget.Center - entityOwner.Center;
                ownerRadius = entityOwner.Radius;
            }
            else if (targetingOrigin != null)
            {
                vectorToTarget = currentTarget.Center - targetingOrigin.position;
            }
            else
            {
                vectorToTarget = currentTarget.Center - transform.position;
            }
            if (!includeYAxisForDistance)
            {
                vectorToTarget.y = 0;
            }

            // Unlike the scan, this uses the true length, so an offset of (6,0,8) with owner
            // radius 1 and target radius 2 gives 10 - 1 - 2 = 7. The result can go negative when
            // the spheres overlap.
            distanceToTarget = vectorToTarget.magnitude - ownerRadius - currentTarget.Radius;
        }
        else
        {
            // Having no target reports the largest float as the distance.
            distanceToTarget = float.MaxValue;
        }
    }
}
