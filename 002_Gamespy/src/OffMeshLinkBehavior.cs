using UnityEngine;

/// <summary>
/// Manual off-mesh link: trigger colliders at each end hand an arriving actor to the link, and per
/// frame flags report transitions to the state controller.
/// </summary>
public class OffMeshLinkBehavior : StateBehavior {

    /// <summary>
    /// Values are stored as ints, so existing entries must not be renumbered.
    /// </summary>
    public enum OffMeshLinkSizeCatgeory : int {
        None = 0,
        Small = 1,
        Medium = 2,
        Large = 3,

        // Insert new usages before here.
    } 

    public AnimationCurve transitionCurve;                          // transitions agent along the link with height offsets
    public float transitionSpeed;                                   // speed that the agent traverses the curve
    public float transitionSpeedMultiplier = 1f;                    // defaults to 1, must be reset by owner when using ExecuteTransition() for any non default value

    public SimpleColliderBehavior startTriggerCollider;        // once collided with this trigger, if there is a valid navagent, transition begins
    public GameObject endPoint;                              // end point of the link
    public OffMeshLinkSizeCatgeory allowableActorSize;              // the size of the actor allowed to use this link with a navmesh agent

    private SimpleColliderBehavior endTriggerCollider;         // once collided with this trigger, if there is a valid navagent, transition begins

    public OffMeshLink LinkData {
        get { return offMeshLink; }
    }

    // Script state variables
    protected enum OffMeshLinkStateVariables {
        LinkActive,         // If true, link is active, else its not
        ExecuteFromStart,   // Transition executing from the start point
        ExecuteFromEnd,     // Transition executing from the end point
        ArrivalAtStart,     // Transition arrived at the start point
        ArrivalAtEnd,       // Transition arrived at the end point
        /// <summary>
        /// Exposed count and name lookups rely on this staying last.
        /// </summary>
        VariableCount,      // Insert state before this line
    }

    private OffMeshLink offMeshLink;
    private float disableTimer = 0;
    /// <summary>
    /// Seconds the link stays inactive after DisableUsage.
    /// </summary>
    private static readonly float DisableTimeout = 3.0f;

    private bool initialized = false;           //controls initialize

    private bool executingFromStart;            // cleared at the end of each frame
    private bool executingFromEnd;              // cleared at the end of each frame
    private bool arrivalAtStart;                // cleared at the end of each frame
    private bool arrivalAtEnd;                  // cleared at the end of each frame

    public override int ExposedVariablesCount {
        get { return (int)OffMeshLinkStateVariables.VariableCount; }
    }

    void Awake() {
        Init();
    }

    void Update() {
        if (disableTimer > 0) {
            disableTimer -= Time.deltaTime;

            if (disableTimer <= 0) {
                // Timeout elapsed, so the link may be used again.
                offMeshLink.activated = true;
            }
        }


        // Flags are cleared at the end of Update, so anything set by ExecuteTransition or
        // CompleteTransition is only readable until this object's next Update.
        executingFromStart = executingFromEnd = false;
        arrivalAtStart = arrivalAtEnd = false;
    }
    
    void OnEnable() {
        Init();

        // For the first enable, OffMeshLink is null as Awake doesn't execute before OnEnable.
        // Short circuit this scenario.
        if (disableTimer == 0 && offMeshLink != null) {
            offMeshLink.activated = true;
        }

        executingFromStart = executingFromEnd = false;
        arrivalAtStart = arrivalAtEnd = false;
    }
    
    void OnDisable() {
        if (offMeshLink != null) {
            offMeshLink.activated = false;
        }
    }

    public override string GetVariableName(int index) {
        if (index >= 0 && index < (int)OffMeshLinkStateVariables.VariableCount) {
            return ((OffMeshLinkStateVariables)index).ToString();
        }
        return base.GetVariableName(index);
    }

    public override int GetVariableIndex(string variableName) {
        for (int varIndex = 0; varIndex < (int)OffMeshLinkStateVariables.VariableCount; ++varIndex) {
            if (((OffMeshLinkStateVariables)varIndex).ToString() == variableName) {
                return varIndex;
            }
        }
        return base.GetVariableIndex(variableName);
    }

    public override System.Type GetVariableType(int index) {
        OffMeshLinkStateVariables stateVariable = (OffMeshLinkStateVariables)index;

        switch (stateVariable) {
        case OffMeshLinkStateVariables.LinkActive:
        case OffMeshLinkStateVariables.ExecuteFromStart:
        case OffMeshLinkStateVariables.ExecuteFromEnd:
        case OffMeshLinkStateVariables.ArrivalAtStart:
        case OffMeshLinkStateVariables.ArrivalAtEnd:
            return typeof(int);
        }
        return base.GetVariableType(index);
    }

    public override bool GetNumericVariableValue(int index, out float numericValue) {
        numericValue = 0.0f;
        return base.GetNumericVariableValue(index, out numericValue);
    }

    public override bool GetNumericVariableValue(int index, out int numericValue) {
        numericValue = 0;
        OffMeshLinkStateVariables stateVariable = (OffMeshLinkStateVariables)index;
        switch (stateVariable) {
        case OffMeshLinkStateVariables.LinkActive:
            // Throws if Init never found the link, for example with no start collider or end point
            // assigned.
            numericValue = offMeshLink.activated == true ? 1 : 0;
            return true;
        case OffMeshLinkStateVariables.ExecuteFromStart:
            numericValue = executingFromStart == true ? 1 : 0;
            return true;
        case OffMeshLinkStateVariables.ExecuteFromEnd:
            numericValue = executingFromEnd == true ? 1 : 0;
            return true;
        case OffMeshLinkStateVariables.ArrivalAtStart:
            numericValue = arrivalAtStart == true ? 1 : 0;
            return true;
        case OffMeshLinkStateVariables.ArrivalAtEnd:
            numericValue = arrivalAtEnd == true ? 1 : 0;
            return true;
        }

        return base.GetNumericVariableValue(index, out numericValue);
    }

    private void Init() {
        // Without a start collider or end point the link is never initialized and offMeshLink
        // stays null.
        if (initialized == true || startTriggerCollider == null || endPoint == null) {
            return;
        }

        offMeshLink = GetComponent<OffMeshLink>();

        //get trigger colliders and register events
        if (startTriggerCollider) {
            startTriggerCollider.TriggerEnterEvent += OnStartCollisionEnter;
        }

        endTriggerCollider = endPoint.GetComponent<SimpleColliderBehavior>();
        if (endTriggerCollider) {
            endTriggerCollider.TriggerEnterEvent += OnEndCollisionEnter;
        }

        initialized = true;
    }

    public void OnStartCollisionEnter(GameObject triggerObject) {
        // Entering at the start sends the actor toward the end point, and the reverse below.
        HandleLinkInteraction(endPoint.transform.position, triggerObject.GetComponent<Actor>());
    }

    public void OnEndCollisionEnter(GameObject triggerObject) {
        HandleLinkInteraction(startTriggerCollider.transform.position, triggerObject.GetComponent<Actor>());
    }

    void HandleLinkInteraction(Vector3 linkPosition, Actor linkUser) {
        if (linkUser != null) {
            // If this link was disabled by the linkUser, it should be reenabled.
            if (disableTimer > 0) {
                offMeshLink.activated = true;
                disableTimer = 0;
            }
            linkUser.TriggerManualOffMeshLink(this, linkPosition);
        }
    }

    /// <summary>
    /// Flag based communication to indicate that the target is an initial point of execution, perform a reverse transition out of this link.
    /// Event needs to be cleared at end of frame.
    /// </summary>
    public void ExecuteTransition(Vector3 target) {
        float endPointDistance = (target - endPoint.transform.position).sqrMagnitude;
        float startPointDistance = (target - startTriggerCollider.transform.position).sqrMagnitude;

        // Target nearer the end point means the crossing starts at the start side.
        if (endPointDistance < startPointDistance) {
            executingFromStart = true;
        }
        else {
            executingFromEnd = true;
        }
    }

    public void CompleteTransition(Vector3 target) {
        float endPointDistance = (target - endPoint.transform.position).sqrMagnitude;
        float startPointDistance = (target - startTriggerCollider.transform.position).sqrMagnitude;

        // Ties count as arriving at the end.
        if (endPointDistance > startPointDistance) {
            arrivalAtStart = true;
        }
        else {
            arrivalAtEnd = true;
        }
    }

    // Invoked when the macthing FSM attempts to teleport; We don't want to immediately reignite the off mesh link, 
    // so we establish a debounce timer.  Each execution resets the timer for collision detection.
    public void DisableUsage() {
        offMeshLink.activated = false;
        disableTimer = DisableTimeout;
    }
}
