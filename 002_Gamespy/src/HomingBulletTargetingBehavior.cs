using UnityEngine;

/// <summary>
/// Targeting behavior that allows a bullet to home in on its target based on a turning speed calculation.
/// </summary>
[AddComponentMenu("Scripts/Targeting/HomingBulletTargetingBehavior")]
public class HomingBulletTargetingBehavior : AngleThresholdTargetingBehavior
{
    public float turnRate;

    /// <summary>
    /// This hides the base Start. Starting the timer at zero delays the first acquisition by one
    /// acquireAttemptDelay.
    /// </summary>
    void Start()
    {
        if (entityOwner == null)
        {
            this.enabled = false;
        }
        this.SetTarget(null);
        acquireAttemptDelay = Mathf.Max(0.1f, acquireAttemptDelay);
        acquireAttemptTimer = 0.0f;
    }

    void OnDisable()
    {
        acquireAttemptTimer = 0;
        SetTarget(null);
    }

    void Update()
    {
        if (entityOwner == null)
            return;

        // While the owning entity is disabled, the timer is held at the full delay, so the first
        // enabled frame acquires immediately.
        if (!entityOwner.enabled)
        {
            // Don't acquire when disabled
            acquireAttemptTimer = acquireAttemptDelay;
            SetTarget(null);
            return;
        }

        // Look for a target and switch to a new one if necessary
        if (currentTarget == null || acquireContinuously)
        {
            acquireAttemptTimer += Time.deltaTime;
            if(acquireAttemptTimer >= acquireAttemptDelay)
            {
                AcquireTarget();
                acquireAttemptTimer = 0.0f;
            }
        }
        else
        {
            this.UpdateTargetDistance();
        }

        // Steering only happens toward living targets; a dead target is still kept but no longer
        // steered toward.
        if (currentTarget != null && currentTarget.Health > 0)
        {
            Vector3 newDirection = currentTarget.Center - entityOwner.Center;

            // Don't consider height when turning
            var y = newDirection.y;
            newDirection.y = entityOwner.Direction.y;
            var angle = Vector3.Angle(newDirection, entityOwner.Direction);
            newDirection.y = y;

            // Don't turn around on the vertical axis
            if (angle >= 90f)
                newDirection.y = 1f;

            // Turn the direction
            Vector3 newCalculatedDirection = Vector3.RotateTowards(
                entityOwner.Direction,
                newDirection,
                turnRate * Time.deltaTime,
                1.0f);

            entityOwner.Direction = newCalculatedDirection;
        }
    }
}
