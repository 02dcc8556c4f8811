using UnityEngine;

/// <summary>
/// Trigger zone helper: on enter and exit of the SimpleColliderBehavior on this object it toggles
/// objects and optionally switches a state on another object's StateController.
/// </summary>
public class ColliderListener: MonoBehaviour {
    public GameObject[] enterActivateObject;   //if this array of gameobject is not emplty they will be activated
    public GameObject[] enterDeactivateObject; //if this array of gameobject is not emplty they will be deactivated
    public GameObject[] exitActivateObject;    //if this array of gameobject is not emplty they will be activated
    public GameObject[] exitDeactivateObject;  //if this array of gameobject is not emplty they will be deactivated
    
    public GameObject stateControllerOwner;
    public string enterStateName;              //if not null, then activates state with name of enterStateName
    public string exitStateName;               //if not null, then activates state with name of exitStateName

    SimpleColliderBehavior triggerCollider;
    StateController stateController;

    /// <summary>
    /// Nothing is wired up if there is no SimpleColliderBehavior on this object, so the enter and
    /// exit handlers never fire.
    /// </summary>
    private void Awake() {
        triggerCollider = GetComponent<SimpleColliderBehavior>();

        if (triggerCollider) {
            triggerCollider.TriggerEnterEvent += OnEnter;
            triggerCollider.TriggerExitEvent += OnExit;
        }

        if (stateControllerOwner) {
            stateController = stateControllerOwner.GetComponent<StateController>();
        }
    }

    public void OnEnter(GameObject triggerObject) {
        SetActiveOnObjects(true, enterActivateObject);
        SetActiveOnObjects(false, enterDeactivateObject);

        // A state switch needs both an owner carrying a StateController and a non-null name; the
        // triggering object is ignored.
        if (stateController != null && enterStateName != null) {
            stateController.SetStateActive(enterStateName);
        }
    }

    public void OnExit(GameObject triggerObject) {
        SetActiveOnObjects(true, exitActivateObject);
        SetActiveOnObjects(false, exitDeactivateObject);

        if (stateController != null && exitStateName != null) {
            stateController.SetStateActive(exitStateName);
        }
    }
    
    /// <summary>
    /// The array must not be null itself, only its elements may be; null entries are skipped.
    /// </summary>
    private void SetActiveOnObjects(bool active, GameObject[] objects) {
        for (int index = 0; index < objects.Length; ++index) {
            if (objects[index] != null) {
                objects[index].active = active;
            }
        }
    }
}
