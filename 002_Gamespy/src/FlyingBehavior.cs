using UnityEngine;

/// <summary>
/// Drifts the actor's YOffset toward the target's height, clamped to the fly zone's height range
/// from EnvironmentManager.
/// </summary>
[AddComponentMenu("Scripts/Movement/FlyingBehavior")]
public class FlyingBehavior : MonoBehaviour {
    /// This is a temporary script.  It should match to the design of the AI eventually,
    /// so this behavior will be created by the gameplay AI controller
    
    public TargetingBehaviorInterface targetingInterface;  //reference to a targeting behavior, if no valid target, this flying behavior script will do nothing

    public Transform target;
    private Actor actor;
    private float flyingOffsetMin;
    private float flyingOffsetMax;
    private float targetThreshold = 0.1f;

    private void Awake() {
        // Get required components
        actor = GetComponent<Actor>();
        if (actor == null) {
            return;
        }
        // Set before Init so the height range is looked up for the fly zone terrain type.
        actor.WalkableTerrainType = EnvironmentManager.TerrainType.NavMeshFlyZone;          //makes enity able to walk on flying zone
    }

    private void Start() {
        Init();
    }

    public void Update() {
        if (targetingInterface != null) {
            // Without a valid target the target is cleared, so this update changes nothing.
            target = targetingInterface.HasValidTarget() == true ? targetingInterface.GetTargetObject().transform : null;

        }

        if (target != null) {
            float yOffset = target.transform.position.y - actor.transform.position.y;

            // Dead band of targetThreshold: height differences within 0.1 leave the offset
            // unchanged, which avoids jitter around the target height.
            if (yOffset < (-targetThreshold)) {
                // Offset changes at speedMax units per second, e.g. speedMax 4 at 0.02 s per frame
                // moves it 0.08.
                actor.YOffset -= actor.speedMax * Time.deltaTime;
                if (actor.YOffset < flyingOffsetMin) {
                    actor.YOffset = flyingOffsetMin;
                }
            }
            else if (yOffset > targetThreshold) {
                 actor.YOffset += actor.speedMax * Time.deltaTime;
                if (actor.YOffset > flyingOffsetMax) {
                    actor.YOffset = flyingOffsetMax;
                }
            }
        }
    }

    /// <summary>
    /// Re-enabling restores the fly zone terrain type and picks a new random height.
    /// </summary>
    void OnEnable() {
        if (actor != null) {
            actor.WalkableTerrainType = EnvironmentManager.TerrainType.NavMeshFlyZone;
        }
        Init();
    }

    private void Init() {
        // The min and max depend on actor.WalkableTerrainType, so it must be set before this runs.
        flyingOffsetMin = SingletonClass<EnvironmentManager>.Instance.GetHeightOffsetMin(actor.WalkableTerrainType);
        flyingOffsetMax = SingletonClass<EnvironmentManager>.Instance.GetHeightOffsetMax(actor.WalkableTerrainType);

        // Randomize first offset
        if (actor != null) {
            actor.YOffset = Random.Range(flyingOffsetMin, flyingOffsetMax);
        }
    }

}
