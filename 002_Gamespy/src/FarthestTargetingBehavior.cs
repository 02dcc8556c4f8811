/*
 * Reuses the closest-target start-up, timing and distance refresh, but picks the entity with the
 * largest squared score, measured from targetingOrigin and reduced by both squared radii.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Targeting/FarthestTargetingBehavior")]
public class FarthestTargetingBehavior : ClosestTargetingBehavior
{
    protected override void AcquireTarget()
    {
        Entity targetEntity = null;
        // Starting at zero means only a candidate with a positive score can win; if none has one,
        // the target becomes null. Offsets of length 5 and 10 with zero radii score 25 and 100, so
        // the second is kept.
        float targetDistanceSquared = 0.0f;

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
                    if (dist > targetDistanceSquared)
                    {
                        targetDistanceSquared = dist;
                        targetEntity = tempEntity;
                    }
                }
            }
        }

        this.SetTarget(targetEntity);
    }
}
