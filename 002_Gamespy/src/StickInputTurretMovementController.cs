/*
 * Turns a turret entity with a stick found by GameObject name: stick x changes heading and stick y
 * changes pitch, each by at most a speed times the frame time. Heading is kept within
 * turretHeadingMax/2 degrees of the heading captured on Start or OnEnable. The heading and pitch
 * are turned into a direction vector, and the pitch part of Facing is clamped between
 * turretPitchMin and turretPitchMax.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Movement/StickInputTurretMovementController")]
public class StickInputTurretMovementController : MonoBehaviour {
    protected Entity entity;
    protected StickInput stickInput;

    public float movementScale = 5.0f;
    public string inputPadName = "TurretInputPad";
    public float turretRotSpeed = 360;
    public float turretPitchSpeed = 180;
    /// <summary>
    /// Reference heading in degrees for the heading limit.
    /// </summary>
    float startHeading;

    public float turretPitchMin = -160.0f;
    public float turretPitchMax = -30.0f;
    public float turretHeadingMax = 180;

    void Start() {
        entity = GetComponent<Entity>();
        if (entity == null) {
            return;
        }

        startHeading = entity.transform.eulerAngles.y;
    }

    /// <summary>
    /// On the first enable, entity is still null because Start has not run, so Start captures the
    /// heading instead.
    /// </summary>
    void OnEnable() {
        if (entity != null) {
            startHeading = entity.transform.eulerAngles.y;
        }
    }

    void Update() {
        // If stickInput is null, then it is either a turret driven by a non-player
        // or the player hasn't been created/initialized yet
        if (stickInput == null) {
            // The search by name repeats every frame until an object with that name exists.
            GameObject go = GameObject.Find(inputPadName);
            if (go != null) {
                stickInput = go.GetComponent<StickInput>();
            } else {
                return;
            }
        }

        float speed = turretRotSpeed * Time.deltaTime;
        Vector2 stickVec = stickInput.MovementVector;
        if (stickVec.magnitude > 0f) {
            Vector3 stickDir = Vector3.zero;

            Vector3 testAngle = entity.transform.eulerAngles;
            float prevHeading = testAngle.y;			// in case of clockwise violation, restore heading back to this

            // With turretRotSpeed 360 and a 0.02 s frame, speed is 7.2, so a stick x of 0.5 turns
            // 3.6 degrees.
            testAngle.y = Mathf.MoveTowardsAngle(testAngle.y, testAngle.y + (stickVec.x * speed), speed);

            testAngle.x = Mathf.MoveTowardsAngle(testAngle.x, testAngle.x + (stickVec.y * speed), speed);

            // limit heading access
            if (turretHeadingMax < 360) {
                // With turretHeadingMax 180, heading may stay within 90 degrees either side of
                // startHeading; past that, only the heading reverts, and the pitch change is kept.
                float deltaAng = Mathf.DeltaAngle(testAngle.y, startHeading);
                if (deltaAng < -turretHeadingMax / 2 || deltaAng > turretHeadingMax / 2) {
                    testAngle.y = prevHeading;
                }
            }
            stickDir.x = Mathf.Sin(testAngle.y * Mathf.Deg2Rad);
            stickDir.z = Mathf.Cos(testAngle.y * Mathf.Deg2Rad);

            // Pitch enters only as its sine, so the vector is not unit length unless the pitch is
            // zero.
            stickDir.y = Mathf.Sin(testAngle.x * Mathf.Deg2Rad);

            entity.Direction = stickDir;

            Vector3 newFacing = Vector3.zero;

            speed = turretPitchSpeed * Time.deltaTime;
            newFacing = entity.Facing;

            // Facing.y is read as radians here and converted to degrees before it is moved and
            // clamped.
            float aim = newFacing.y * Mathf.Rad2Deg;
            aim = Mathf.MoveTowardsAngle(aim, aim + (stickVec.y * speed), speed);
            // test for clamp
            if (aim < turretPitchMin) {
                aim = turretPitchMin;
            } else if (aim > turretPitchMax) {
                aim = turretPitchMax;
            }
            newFacing.y = aim * Mathf.Deg2Rad;
            entity.Facing = newFacing;

            stickDir.y = newFacing.y;
            // This second assignment replaces the one above, leaving Facing as the heading vector
            // with the clamped pitch as y.
            entity.Facing = stickDir;
        }
    }
}
